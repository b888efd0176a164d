using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Resources;
using SolraNia;

namespace De.Lantavo.Common.Localization
{
    /// <summary>
    /// Provides dynamic access to current localized texts, all supported cultures, and culture switching.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:Parameter names must begin with lower-case letter", Justification = "It's automatically generated code.")]
    public static class LantavoLocalization
    {
        /// <summary>
        /// The name of project's main <see cref="ResourceManager"/> representing <c>Language.resx</c>.
        /// </summary>
        private static readonly ResourceManager LanguageResourceManager = Language.ResourceManager;

        /// <summary>
        /// The localized objects of our project's current <see cref="ResourceManager"/> in <see cref="CultureInfo.InvariantCulture"/>.
        /// </summary>
        private static readonly Dictionary<string, object> _invariantLocalizedObjects;

        /// <summary>
        /// The separator in <see cref="ResourceKeys"/>.
        /// </summary>
        private const string _resourceKeySeparator = "_";

        /// <summary>
        /// The <see cref="string"/> used for undefined zero values of an <see cref="Enum"/>.
        /// </summary>
        private const string _fallbackZeroEnumName = "Zero";

        /// <summary>
        /// The default <see cref="CultureInfo"/> name instead of <see cref="CultureInfo.InvariantCulture"/>.
        /// </summary>
        private const string _defaultLanguageName = "en-US";

        /// <summary>
        /// Gets the name of the <see cref="CurrentCulture"/> property.
        /// </summary>
        public const string CurrentCulturePropertyName = "CurrentCulture";

        /// <summary>
        /// Gets the value of the <see cref="CurrentCulture"/> property.
        /// </summary>
        private static LantavoCultureWrapper _currentCulture;

        /// <summary>
        /// Initializes all <see langword="static"/> fields of the <see cref="LantavoLocalization"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Static methods are fine here, only application code (in tests this rule is unnecessary) is decreased.")]
        static LantavoLocalization()
        {
            // Loads the invariant resources with no fallbacks first, because later lookups build
            // on this dictionary; GetLocalizedObjects(culture) passes it in as the fallback, so
            // every per-culture dictionary starts with all invariant keys.
            _invariantLocalizedObjects = GetLocalizedObjects(CultureInfo.InvariantCulture, null);
            // The system culture and region are read once, here, and define the default culture
            // name and DefaultRegionIsMetric for the whole lifetime of the process.
            var cultureAndRegionInfo = GetCurrentCultureAndRegionInfo();
            var defaultCurrentCultureName = cultureAndRegionInfo.Item1.Name;
            DefaultRegionIsMetric = cultureAndRegionInfo.Item2.IsMetric;

            // Resource lookups are case-sensitive, so a composed key must match the resource name
            // exactly, including case.
            LanguageResourceManager.IgnoreCase = false;
            // The key list comes from the invariant resources only, so keys that exist only in a
            // translated resource are not listed in ResourceKeys.
            var invariantResourceKeys = _invariantLocalizedObjects.Keys.ToList();
            ResourceKeys = new ReadOnlyCollection<string>(invariantResourceKeys);

            // The report receives the same list that backs ResourceKeys, so both see one identical
            // set of keys.
            LantavoLocalizationReport.Initialize(invariantResourceKeys);

            // Every culture known to the platform is probed, and only the ones with their own
            // resource set count (createIfNotExists true, tryParents false). Parents are not
            // tried, so a culture that falls back to another culture's resources is not listed.
            var availableCultures = CultureInfo.GetCultures(CultureTypes.AllCultures).Where(
                c => LanguageResourceManager.GetResourceSet(c, true, false) != null).
                    ToList();

            // zh-CN and zh-TW are always offered, even when no resource set of their own was found
            // for them.
            if (!availableCultures.Any(c => string.Equals(c.Name, "zh-CN", StringComparison.Ordinal)))
            {
                availableCultures.Add(new CultureInfo("zh-CN"));
            }

            if (!availableCultures.Any(c => string.Equals(c.Name, "zh-TW", StringComparison.Ordinal)))
            {
                availableCultures.Add(new CultureInfo("zh-TW"));
            }

            // The list is ordered by NativeName, so AvailableCultures appears in the order a user
            // reads the language names in their own script. The fallback AvailableCultures.First()
            // therefore depends on this ordering.
            availableCultures = new List<CultureInfo>(availableCultures.OrderBy(c => c.NativeName));

            // Norwegian Nynorsk ("nn") is never offered, even when resources exist for it. A
            // warning is traced when it is removed.
            var excludeNynorsk = LantavoCultureWrapper.GetCultureInfo("nn");
            if (excludeNynorsk != null && availableCultures.Contains(excludeNynorsk))
            {
                availableCultures.Remove(excludeNynorsk);
                LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Warning, "The language '{0}' (our \"#-language\") was removed from the localization cultures.", "nn");
            }

            // The list is never left empty: with no cultures found, the invariant culture becomes
            // the only entry, so AvailableCultures.First() further down cannot throw.
            if (availableCultures.Count == 0)
            {
                availableCultures.Add(CultureInfo.InvariantCulture);
            }
            else if (availableCultures.Count > 1)
            {
                // The invariant culture is dropped only when real languages exist alongside it.
                availableCultures.Remove(CultureInfo.InvariantCulture);

                if (availableCultures.Count > 1)
                {
                    // If neutral "en" has specific children such as "en-US" in the list, "en"
                    // itself is removed so only the specific variants are offered. With only "en"
                    // present, it stays.
                    var culture = LantavoCultureWrapper.GetCultureInfo("en");
                    if (culture != null && availableCultures.Contains(culture))
                    {
                        var variations = availableCultures.Where(c => culture.Equals(c.Parent)).ToArray();
                        if (variations.Any())
                        {
                            availableCultures.Remove(culture);
                            LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Info, "The language '{0}' was removed from the localization cultures. Available languages: '{1}'.", "en", string.Join("', '", variations.Select(c => c.Name)));
                        }
                    }
                }
            }

            // Each culture gets exactly one wrapper instance. Later code compares by that
            // reference (DoSetCurrentCulture uses ReferenceEquals), so callers should always pass
            // wrappers taken from this collection.
            AvailableCultures = new ReadOnlyObservableCollection<LantavoCultureWrapper>(new ObservableCollection<LantavoCultureWrapper>(availableCultures.Select(c => new LantavoCultureWrapper(c))));

            // Default order: the system culture or its nearest available parent, then "en-US" or
            // its parent "en", then the first culture by native name. For example, a system
            // culture of de-AT with only "de" available resolves to "de".
            DefaultCulture = GetAvailableCulture(defaultCurrentCultureName, true) ??
                             GetAvailableCulture(_defaultLanguageName, true) ??
                             AvailableCultures.First();

            // Goes through the property setter, so StaticPropertyChanged is already raised during
            // type initialization, before any subscriber can exist.
            CurrentCulture = DefaultCulture;
        }

        /// <summary>
        /// Occurs when a <see langword="static"/> property of this class has changed.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Raises the <see cref="StaticPropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property that has changed.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "This is talking about instance methods.")]
        [SuppressMessage("OptimumCode.Performance.Interdependence", "CR1000:AvoidUsingMethodsOfCurrentInstance", Justification = "Acts like an extension method.")]
        private static void OnStaticPropertyChanged(string propertyName)
        {
            // Passes a null sender, since the property is static. The property name lets listeners
            // such as bindings refresh their localized texts.
            StaticPropertyChanged.Raise(null, new PropertyChangedEventArgs(propertyName));
        }

        #region culture

        /// <summary>
        /// Gets all the resource keys that LantavoLocalization knows, independent from the current setting.
        /// </summary>
        public static ReadOnlyCollection<string> ResourceKeys { get; }

        /// <summary>
        /// Gets all available cultures that LantavoLocalization has for switching.
        /// </summary>
        public static ReadOnlyObservableCollection<LantavoCultureWrapper> AvailableCultures { get; }

        /// <summary>
        /// Gets a value indicating whether the default region is metric.
        /// </summary>
        public static bool DefaultRegionIsMetric { get; }

        /// <summary>
        /// Gets the default culture that LantavoLocalization has for switching. Remark: prefers <see cref="CultureInfo.CurrentCulture"/>, then <see cref="_defaultLanguageName"/>, then <see cref="AvailableCultures"/>.
        /// </summary>
        public static LantavoCultureWrapper DefaultCulture { get; }

        /// <summary>
        /// <para>Gets/sets the current culture that LantavoLocalization is looking/ has switched to. Setter throws <see cref="ArgumentException"/> if value is not available.</para>
        /// <para>Inform all PropertyChanged-listeners afterwards.</para>
        /// </summary>
        public static LantavoCultureWrapper CurrentCulture
        {
            [DebuggerHidden]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Validation done at the beginning.")]
            get
            {
                return _currentCulture;
            }

            [DebuggerHidden]
            [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "Better for debugging.")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Already validated.")]
            set
            {
                // Matches on the wrapped CultureInfo instead of the wrapper reference, so an equal
                // wrapper created elsewhere is swapped for the stored instance. A null value
                // matches nothing here.
                var availableCulture = AvailableCultures.FirstOrDefault(x => x.Culture == value?.Culture);
                if (availableCulture != null)
                {
                    DoSetCurrentCulture(availableCulture);
                }
                else
                {
                    // Unlike SetCurrentCulture, this setter throws instead of returning false. The
                    // current culture stays unchanged.
                    var valueCultureName = (value?.Culture?.Name ?? "null");
                    var currentCultureName = (CurrentCulture?.Culture?.Name ?? "null");
                    LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Error, "Culture '{0}' not available, hence adhering to '{1}'.", valueCultureName, currentCultureName);
                    throw new ArgumentException(LantavoCommonToolsForLocalization.InvariantFormat("Culture '{0}' not available.", valueCultureName), "value");
                }
            }
        }

        /// <summary>
        /// Sets the <see cref="CurrentCulture"/> to the specified <paramref name="cultureName"/> if it is contained within <see cref="AvailableCultures"/>.
        /// </summary>
        /// <param name="cultureName">The name of the culture to switch to. May be <see langword="null"/>, which returns <see langword="null"/>.</param>
        /// <param name="useParents">Allow dedicated culture to equal parent culture (with lower specification, eg "en-GB" equals "en").</param>
        /// <returns>The operation's result.</returns>
        [SuppressMessage("OptimumCode.Performance.Interdependence", "CR1000:AvoidUsingMethodsOfCurrentInstance", Justification = "Informing about current culture change.")]
        [SuppressMessage("OptimumCode.TestMethodsStructure", "CR1002:TestMethodShouldContainAssertions", Justification = "To avoid checking asserts in tests, no assert is added if some will be checked later in the method under test.")]
        public static bool? SetCurrentCulture(string cultureName, bool useParents)
        {
            // A null name returns null instead of false, so callers can tell "nothing requested"
            // apart from "not available".
            if (cultureName == null)
            {
                return null;
            }

            // The raw name is passed along so the warning can still name it when it does not
            // resolve to a CultureInfo.
            return DoSetCurrentCulture(LantavoCultureWrapper.GetCultureInfo(cultureName), cultureName, useParents);
        }

        /// <summary>
        /// Sets the <see cref="CurrentCulture"/> to the specified <paramref name="culture"/> if it is contained within <see cref="AvailableCultures"/>.
        /// </summary>
        /// <param name="culture">The culture to switch to. May be <see langword="null"/>, which returns <see langword="null"/>.</param>
        /// <param name="useParents">Allow dedicated culture to equal parent culture (with lower specification, eg "en-GB" equals "en").</param>
        /// <returns>The operation's result.</returns>
        [SuppressMessage("OptimumCode.Performance.Interdependence", "CR1000:AvoidUsingMethodsOfCurrentInstance", Justification = "Informing about current culture change.")]
        [SuppressMessage("OptimumCode.TestMethodsStructure", "CR1002:TestMethodShouldContainAssertions", Justification = "To avoid checking asserts in tests, no assert is added if some will be checked later in the method under test.")]
        public static bool? SetCurrentCulture(CultureInfo culture, bool useParents)
        {
            if (culture == null)
            {
                return null;
            }

            return DoSetCurrentCulture(culture, null, useParents);
        }

        /// <summary>
        /// Sets the <see cref="CurrentCulture"/> to the specified <paramref name="culture"/> if it is contained within <see cref="AvailableCultures"/>.
        /// </summary>
        /// <param name="culture">The culture to switch to. May be <see langword="null"/>, which returns <see langword="null"/>.</param>
        /// <param name="useParents">Allow dedicated culture to equal parent culture (with lower specification, eg "en-GB" equals "en").</param>
        /// <returns>The operation's result.</returns>
        [SuppressMessage("OptimumCode.Performance.Interdependence", "CR1000:AvoidUsingMethodsOfCurrentInstance", Justification = "Informing about current culture change.")]
        [SuppressMessage("OptimumCode.TestMethodsStructure", "CR1002:TestMethodShouldContainAssertions", Justification = "To avoid checking asserts in tests, no assert is added if some will be checked later in the method under test.")]
        public static bool? SetCurrentCulture(LantavoCultureWrapper culture, bool useParents)
        {
            if (culture == null)
            {
                return null;
            }

            // The null-conditional here is redundant because the null check above already
            // returned; it only forwards the wrapped culture.
            return DoSetCurrentCulture(culture?.Culture, null, useParents);
        }

        /// <summary>
        /// Returns an available culture that matches the specified <paramref name="cultureName"/> OR an available culture's parent if <paramref name="useParents"/> is <see langword="true"/>.
        /// </summary>
        /// <param name="cultureName">The name of the culture to test availability for. May be <see langword="null"/>, so <see langword="null"/> will return.</param>
        /// <param name="useParents">Determine if availability should allow considering dedicated culture as parent culture (with lower specification, eg "en-GB" equals "en").</param>
        /// <returns>The availability result.</returns>
        [SuppressMessage("OptimumCode.TestMethodsStructure", "CR1002:TestMethodShouldContainAssertions", Justification = "To avoid checking asserts in tests, no assert is added if some will be checked later in the method under test.")]
        public static LantavoCultureWrapper GetAvailableCulture(string cultureName, bool useParents)
        {
            // The name is resolved to a CultureInfo first. A null result leads to a null return.
            return GetAvailableCulture(LantavoCultureWrapper.GetCultureInfo(cultureName), useParents);
        }

        /// <summary>
        /// Returns an available culture that equals the specified <paramref name="culture"/> OR an available culture's parent culture if <paramref name="useParents"/> is <see langword="true"/>.
        /// </summary>
        /// <param name="culture">The culture to test availability for. May be <see langword="null"/>, so <see langword="null"/> will return.</param>
        /// <param name="useParents">Determine if availability should allow considering dedicated culture as parent culture (with lower specification, eg "en-GB" equals "en").</param>
        /// <returns>The availability result.</returns>
        [SuppressMessage("OptimumCode.TestMethodsStructure", "CR1002:TestMethodShouldContainAssertions", Justification = "To avoid checking asserts in tests, no assert is added if some will be checked later in the method under test.")]
        public static LantavoCultureWrapper GetAvailableCulture(CultureInfo culture, bool useParents)
        {
            LantavoCultureWrapper result = null;
            if (culture != null)
            {
                result = AvailableCultures.FirstOrDefault(c => culture.Equals(c.Culture));
                if ((result == null) && useParents)
                {
                    // Walks up the parents (for example de-AT, then de, then invariant) until a
                    // match is found. This stops at the invariant culture, which is its own
                    // parent, so the recursion always ends.
                    if (!culture.Equals(culture.Parent))
                    {
                        result = GetAvailableCulture(culture.Parent, useParents);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an available culture that equals the specified <paramref name="culture"/> OR an available culture's parent culture if <paramref name="useParents"/> is <see langword="true"/>.
        /// </summary>
        /// <param name="culture">The culture to test availability for. May be <see langword="null"/>, so <see langword="null"/> will return.</param>
        /// <param name="useParents">Determine if availability should allow considering dedicated culture as parent culture (with lower specification, eg "en-GB" equals "en").</param>
        /// <returns>The availability result.</returns>
        [SuppressMessage("OptimumCode.TestMethodsStructure", "CR1002:TestMethodShouldContainAssertions", Justification = "To avoid checking asserts in tests, no assert is added if some will be checked later in the method under test.")]
        public static LantavoCultureWrapper GetAvailableCulture(LantavoCultureWrapper culture, bool useParents)
        {
            return GetAvailableCulture(culture?.Culture, useParents);
        }

        #endregion culture

        #region localization via resourceKey

        /// <summary>
        /// Gets a localized <see cref="string"/> for the specified <paramref name="resourceKey"/> of our default <see cref="Language">resource</see> file in the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="resourceKey">The resource representing the desired <see cref="string"/> to be localized.</param>
        /// <param name="resourceKeyHint">Hint for better identification of missing resource keys.</param>
        /// <returns>The localized <see cref="string"/>.</returns>
        [SuppressMessage("OptimumCode.Performance.Interdependence", "CR1000:AvoidUsingMethodsOfCurrentInstance", Justification = "Acts like an extension method.")]
        public static string GetLocalizedString(CultureInfo culture, string resourceKey, string resourceKeyHint)
        {
            // A missing or non-string resource gives "Key: " plus the key instead of null, so the
            // gap is visible in the UI. Callers therefore never get null back from this method.
            return (GetLocalizedObject(culture, resourceKey, resourceKeyHint) as string) ?? ("Key: " + resourceKey);
        }

        /// <summary>
        /// Gets a localized object for the specified <paramref name="resourceKey"/> of our default <see cref="Language">resource</see> file in the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="resourceKey">The resource representing the desired object to be localized.</param>
        /// <param name="resourceKeyHint">Hint for better identification of missing resource keys.</param>
        /// <returns>The localized object.</returns>
        public static object GetLocalizedObject(CultureInfo culture, string resourceKey, string resourceKeyHint)
        {
            if (culture == null)
            {
                // A null culture means the current culture as it is at call time, not at the time
                // a binding was created.
                culture = CurrentCulture.Culture;
            }

            object result = null;
            // A null or empty key skips the lookup but still counts as a missing key further down.
            if (!string.IsNullOrEmpty(resourceKey))
            {
                try
                {
                    // The ResourceManager uses its own culture fallback here, so a key missing in
                    // de-AT can still be found in de or in the invariant resources.
                    result = LanguageResourceManager.GetObject(resourceKey, culture);
                }
                catch (Exception e)
                {
                    // Exceptions are only traced and the lookup treats them as a missing value, so
                    // localization never throws to the caller.
                    LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Exception, e, "{0} shall not throw any exception.", nameof(GetLocalizedObject));
                }
            }

            if (result == null)
            {
                // Every failed lookup is reported, including ones caused by an exception or an
                // empty key.
                LantavoLocalizationReport.ReportMissingResourceKey(resourceKey, resourceKeyHint);
            }

            return result;
        }

        /// <summary>
        /// Gets a <see cref="Dictionary{TKey,TValue}"/> of all the <see cref="Language"/> resources that can be localized for the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the <see cref="Language"/> resources for. Uses <see cref="CurrentCulture"/> if <see langword="null"/>.</param>
        /// <returns>The <see cref="Dictionary{TKey,TValue}"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", Justification = "This is what we know: it is a culture's name.")]
        public static Dictionary<string, object> GetLocalizedObjects(CultureInfo culture)
        {
            return GetLocalizedObjects(culture, _invariantLocalizedObjects);
        }

        /// <summary>
        /// Gets a <see cref="Dictionary{TKey,TValue}"/> of all the <see cref="Language"/> resources that can be localized for the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the <see cref="Language"/> resources for. Uses <see cref="CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="fallbacks">A <see cref="Dictionary{TKey,TValue}"/> to take over fallbacks from.</param>
        /// <returns>The <see cref="Dictionary{TKey,TValue}"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", Justification = "This is what we know: it is a culture's name.")]
        public static Dictionary<string, object> GetLocalizedObjects(CultureInfo culture, Dictionary<string, object> fallbacks)
        {
            if (culture == null)
            {
                culture = CurrentCulture.Culture;
            }

            Dictionary<string, object> result;
            if (fallbacks != null)
            {
                // Copies the fallbacks, so the caller's dictionary, and the shared invariant
                // dictionary in particular, is never modified.
                result = new Dictionary<string, object>(fallbacks);
            }
            else
            {
                result = new Dictionary<string, object>();
            }

            ResourceSet resourceSet = null;
            try
            {
                // Parents are not tried (tryParents false), so only the culture's own entries
                // overwrite the fallbacks.
                resourceSet = LanguageResourceManager.GetResourceSet(culture, true, false);
            }
            catch (Exception)
            {
                //// It's fine: even ResourceSet creation can throw in some contexts.
            }

            if (resourceSet != null)
            {
                foreach (System.Collections.DictionaryEntry resource in resourceSet)
                {
                    // Entries of the culture replace fallback entries with the same key. Keys
                    // found only in the fallbacks keep their fallback value.
                    result[resource.Key as string] = resource.Value;
                }
            }

            return result;
        }

        #endregion localization via resourceKey

        #region localization via battle-tested strings

        /// <summary>
        /// Gets a battle-tested resource key, based on the specified <paramref name="tile"/> and other parameters.
        /// </summary>
        /// <param name="tile">The <see cref="LantavoLocalizationTile"/> to be used.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The resource key.</returns>
        public static string GetResourceKeyForTile(LantavoLocalizationTile tile, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            // For example tile Foo, purpose Text and a default context give "Tile_Foo_Text".
            return ComposeResourceKey(LantavoLocalizationResourceRelation.Tile.ToString(), tile.ToString(), purpose, context);
        }

        /// <summary>
        /// Gets a battle-tested resource key, based on the specified <paramref name="button"/> and other parameters.
        /// </summary>
        /// <param name="button">The <see cref="LantavoLocalizationButton"/> to be used.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The resource key.</returns>
        public static string GetResourceKeyForButton(LantavoLocalizationButton button, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            return ComposeResourceKey(LantavoLocalizationResourceRelation.Button.ToString(), button.ToString(), purpose, context);
        }

        /// <summary>
        /// Gets a battle-tested resource key, based on the specified <paramref name="button"/> and other parameters.
        /// </summary>
        /// <param name="button">The <see cref="LantavoLocalizationSpecialButton"/> to be used.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The resource key.</returns>
        public static string GetResourceKeyForButton(LantavoLocalizationSpecialButton button, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            return ComposeResourceKey(LantavoLocalizationResourceRelation.SpecialButton.ToString(), button.ToString(), purpose, context);
        }

        /// <summary>
        /// Builds a key from the type that declares the last member of the dotted path, for example
        /// "Address.Street" starting at root Person. It returns null, after tracing, when the path
        /// cannot be resolved to exactly one declaring type.
        /// </summary>
        [SuppressMessage("OptimumCode.Readability", "CR0702:AvoidUsingMethodsOfOtherTypes", Justification = "Finds root declaring type.")]
        [SuppressMessage("OptimumCode.Performance.Interdependence", "CR1000:AvoidUsingMethodsOfCurrentInstance", Justification = "Trace shall be used.")]
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "This allows immediate return.")]
        [SuppressMessage("OptimumCode.TestMethodsStructure", "CR1002:TestMethodShouldContainAssertions", Justification = "To avoid checking asserts in tests, no assert is added if some will be checked later in the method under test.")]
        public static string GetResourceKeyForMember(Type root, string path, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            if ((root == null) || (path == null))
            {
                LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Error, ProblemToGetResourceKey(root, path, purpose, context));
                return null;
            }

            Tuple<Type, string> declaringTypeAndName;
            try
            {
                declaringTypeAndName = GetDeclaringTypeAndMemberName(root, path);
            }
            catch (InvalidOperationException e)
            {
                LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Debug, e, ProblemToGetResourceKey(root, path, purpose, context));
                return null;
            }

            return ComposeResourceKey(declaringTypeAndName.Item1, declaringTypeAndName.Item2, purpose, context);
        }

        /// <summary>
        /// Gets  a battle-tested resource key, based on the specified <paramref name="enumerator"/> and other parameters.
        /// </summary>
        /// <param name="enumerator">The enumerator to be used. Remark: enumerated strings are found within the root namespace of the enumeration type.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The resource key.</returns>
        [SuppressMessage("OptimumCode.Performance.Interdependence", "CR1000:AvoidUsingMethodsOfCurrentInstance", Justification = "Trace shall be used.")]
        [SuppressMessage("OptimumCode.Readability", "CR0702:AvoidUsingMethodsOfOtherTypes", Justification = "Name shall be determined.")]
        [SuppressMessage("OptimumCode.TestMethodsStructure", "CR1002:TestMethodShouldContainAssertions", Justification = "To avoid checking asserts in tests, no assert is added if some will be checked later in the method under test.")]
        public static string GetResourceKeyForEnum(Enum enumerator, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            if (enumerator == null)
            {
                LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Error, ProblemToGetResourceKey(null, null, purpose, context));
                return null;
            }

            var enumType = enumerator.GetType();
            string enumName;
            try
            {
                // Enum.GetName returns null for values without a name, such as combined flags or
                // undefined numbers. Those cases are handled below.
                enumName = Enum.GetName(enumType, enumerator);
                // A value with several names (aliases) takes the name that has a resource key.
                enumName = Enum.GetNames(enumType).FirstOrDefault(n => enumerator.Equals(Enum.Parse(enumType, n)) && _invariantLocalizedObjects.ContainsKey(ComposeResourceKey(enumType, n, purpose, context))) ?? enumName;
            }
            catch (ArgumentException e)
            {
                LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Debug, e, ProblemToGetResourceKey(enumType, enumerator.ToString(), purpose, context));
                return null;
            }

            if (enumName == null)
            {
                // An unnamed zero is still localizable: it normally becomes "Zero". If the enum
                // already defines a member called "Zero", the text "0" is used instead so the two
                // keys do not collide.
                if (Convert.ToInt64(enumerator, CultureInfo.InvariantCulture) == 0)
                {
                    // For example, with enum E { A = 1 } the value (E)0 gives the key
                    // "E_Zero_..."; when E defines Zero = 5, it gives "E_0_...".
                    enumName = Enum.IsDefined(enumType, _fallbackZeroEnumName) ? "0" : _fallbackZeroEnumName;
                }
                else
                {
                    LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Error, ProblemToGetResourceKey(enumType, enumerator.ToString(), purpose, context));
                    return null;
                }
            }

            return ComposeResourceKey(enumType, enumName, purpose, context);
        }

        /// <summary>
        /// Formats the value of specified <paramref name="format"/> string by replacing each format item with the textual representation of the corresponding objects' values.
        /// </summary>
        /// <param name="format">The composite format <see cref="string"/>. May be <see langword="null"/>, which will cause this method to behave like <see cref="string.Empty"/> was passed instead.</param>
        /// <param name="args">The <see cref="object"/>s to format. May be <see langword="null"/>, which will cause this method to behave like an empty array was passed instead.</param>
        /// <returns>The formatted <see cref="string"/>.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Just pass the information.")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Handled here within another tier.")]
        public static string Format(string format, params object[] args)
        {
            // Uses the current culture at call time. A null format or null args behave like empty
            // ones instead of throwing.
            return string.Format(CurrentCulture.Culture, format ?? string.Empty, args ?? Array.Empty<object>());
        }

        /// <summary>
        /// Removes each "Lantavo" and "ILantavo" prefix from the specified <paramref name="text"/>.
        /// </summary>
        /// <param name="text">The text to be modified. May be <see langword="null"/>.</param>
        /// <returns>The modified text.</returns>
        [SuppressMessage("OptimumCode.Readability", "CR0702:AvoidUsingMethodsOfOtherTypes", Justification = "Name shall be determined.")]
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "This allows immediate return.")]
        public static string RemoveLantavo(string text)
        {
            // Only a leading prefix is affected, matched ignoring case. "Lantavo" is tested before
            // "ILantavo", and the two never overlap.
            return text == null ? null : (text.StartsWith("Lantavo", StringComparison.OrdinalIgnoreCase) ? text.Remove(0, "Lantavo".Length) : (text.StartsWith("ILantavo", StringComparison.OrdinalIgnoreCase) ? text.Remove(0, "ILantavo".Length) : text));
        }

        /// <summary>
        /// Gets a battle-tested resource key, based on the specified <paramref name="type"/>, <paramref name="memberName"/>, and other parameters.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> to be used. Remark: <see cref="Type.Name"/> shall be used, while removing any "Lantavo" or "ILantavo" prefix within <see cref="Type.Name"/>.</param>
        /// <param name="memberName">The member name string to be used.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The resource key.</returns>
        [SuppressMessage("OptimumCode.Readability", "CR0702:AvoidUsingMethodsOfOtherTypes", Justification = "Name shall be determined.")]
        internal static string ComposeResourceKey(Type type, string memberName, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            // A null type becomes "<null>" in the next overload, so a key is always produced.
            return ComposeResourceKey(RemoveLantavo(type?.Name), memberName, purpose, context);
        }

        /// <summary>
        /// Gets a battle-tested resource key, based on the specified <paramref name="majorPart"/>, <paramref name="minorPart"/>, and other parameters.
        /// </summary>
        /// <param name="majorPart">The major part to be used. May not be <see langword="null"/>.</param>
        /// <param name="minorPart">The minor part to be used. May not be <see langword="null"/>.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The resource key.</returns>
        internal static string ComposeResourceKey(string majorPart, string minorPart, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            if (majorPart == null)
            {
                majorPart = "<null>";
            }

            if (minorPart == null)
            {
                minorPart = "<null>";
            }

            // A default context is left out of the key: the result is Major_Minor_Purpose,
            // otherwise Major_Minor_Purpose_Context.
            return context == default(LantavoLocalizationContext) ? ComposeResourceKey(majorPart, minorPart, purpose.ToString()) : ComposeResourceKey(majorPart, minorPart, purpose.ToString(), context.ToString());
        }

        /// <summary>
        /// Gets a battle-tested resource key, based on the specified array of string <paramref name="parts"/>.
        /// </summary>
        /// <param name="parts">The parts to be used.</param>
        /// <returns>The resource key.</returns>
        [SuppressMessage("Microsoft.Design", "CA1068:CancellationTokenParametersMustComeLast", Justification = "This is a lightweight method.")]
        internal static string ComposeResourceKey(params string[] parts)
        {
            // Parts are joined with "_" without escaping, so an underscore inside a part cannot be
            // told apart from the separator.
            return string.Join(_resourceKeySeparator, parts);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not quite complicated.")]
        private static Tuple<Type, string> GetDeclaringTypeAndMemberName(Type root, string path)
        {
            string currentMemberName = null;
            Tuple<Type, IEnumerable<System.Reflection.MemberInfo>> currentTypeAndMemberInfos = null;
            // Each dotted segment is resolved in turn, and the member's type becomes the type
            // searched for the next segment.
            var memberNames = path.Split('.');
            var currentType = root;
            foreach (var memberName in memberNames)
            {
                currentMemberName = memberName;

                // Interfaces are searched first so members declared on an interface take
                // precedence. SingleOrDefault throws when the interfaces yield more than one
                // distinct member type, and the caller catches that.
                currentTypeAndMemberInfos = currentType.GetInterfaces()
                                                 .Select(z => GetMemberTypeAndMemberInfos(z, currentMemberName, true))
                                                 .Where(x => x.Item1 != null)
                                                 .GroupBy(x => x.Item1, (t, xs) => new Tuple<Type, IEnumerable<System.Reflection.MemberInfo>>(t, xs.SelectMany(x => x.Item2).Distinct()))
                                                 .SingleOrDefault();
                // If no interface supplies the member, the type itself must have exactly one
                // member type, otherwise Single throws.
                if (currentTypeAndMemberInfos == null)
                {
                    currentTypeAndMemberInfos = GetMemberTypeAndMemberInfos(currentType, currentMemberName, false);
                }

                currentType = currentTypeAndMemberInfos.Item1;
            }

            var declaringTypes = currentTypeAndMemberInfos.Item2.Select(x => x.DeclaringType).Distinct();

            // Picks the most basic declaring type: the one that every other declaring type equals,
            // derives from or implements. For example, a property declared on Base and overridden
            // in Derived resolves to Base.
            return new Tuple<Type, string>(declaringTypes.Single(s => declaringTypes.All(t => t.Equals(s) || t.IsSubclassOf(s) || t.GetInterfaces().Contains(s))), currentMemberName);
        }

        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Correct in this context: Type and Member Name too.")]
        private static Tuple<Type, IEnumerable<System.Reflection.MemberInfo>> GetMemberTypeAndMemberInfos(Type type, string memberName, bool allowEmptyMemberInfos)
        {
            System.Reflection.MemberTypes possibleMemberTypesForLocalization = System.Reflection.MemberTypes.Field | System.Reflection.MemberTypes.Property | System.Reflection.MemberTypes.Method;
            System.Reflection.BindingFlags possibleBindingFlagsForLocalization = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;

            // Only public fields, properties and methods are considered, both instance and static.
            // Overloads of a method share one name and are all returned.
            var memberInfos = type.FindMembers(possibleMemberTypesForLocalization, possibleBindingFlagsForLocalization, Type.FilterName, memberName);
            var memberTypes = memberInfos.Select(
                x =>
                    {
                        Type memberType;
                        switch (x.MemberType)
                        {
                            case System.Reflection.MemberTypes.Field:
                                memberType = ((System.Reflection.FieldInfo)x).FieldType;
                                break;
                            case System.Reflection.MemberTypes.Property:
                                memberType = ((System.Reflection.PropertyInfo)x).PropertyType;
                                break;
                            case System.Reflection.MemberTypes.Method:
                                memberType = ((System.Reflection.MethodInfo)x).ReturnType;
                                break;
                            // Other member kinds cannot occur because of the filter above; null is
                            // kept only for safety of the switch.
                            default:
                                memberType = null;
                                break;
                        }

                        return memberType;
                    })
                .Distinct();
            // Distinct member types must collapse to one. When allowEmptyMemberInfos is true,
            // having no member yields null, which lets the caller fall back to the type itself.
            var mostExplicitDeclaringType = allowEmptyMemberInfos ?
                                                memberTypes.SingleOrDefault() :
                                                memberTypes.Single();
            return new Tuple<Type, IEnumerable<System.Reflection.MemberInfo>>(mostExplicitDeclaringType, memberInfos);
        }

        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "Empty does not exist in all versions used.")]
        private static string ProblemToGetResourceKey(Type root, string path, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            // Reuses the key composition, so the trace shows the key that would have been looked
            // up.
            return "resource key problem for: " + ComposeResourceKey(root, path, purpose, context);
        }

        /// <summary>
        /// Sets the <see cref="CurrentCulture"/> to the available culture matching the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The culture to switch to. May be <see langword="null"/>.</param>
        /// <param name="cultureName">Name of the <paramref name="culture"/>. May be <see langword="null"/> too.</param>
        /// <param name="useParents">Determine if availability should allow considering dedicated culture as parent culture (with lower specification, eg "en-GB" equals "en").</param>
        /// <returns>The operation's result.</returns>
        private static bool DoSetCurrentCulture(CultureInfo culture, string cultureName, bool useParents)
        {
            var availableCulture = GetAvailableCulture(culture, useParents);
            if (availableCulture != null)
            {
                DoSetCurrentCulture(availableCulture);
                return true;
            }

            // The name falls back to the raw cultureName when the CultureInfo could not be
            // resolved.
            var cultureInfoName = (culture?.Name ?? cultureName ?? "null");
            var currentCultureName = (CurrentCulture?.Culture?.Name ?? "null");
            LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Warning, "Culture '{0}' not available, hence adhering to '{1}'.", cultureInfoName, currentCultureName);
            return false;
        }

        /// <summary>
        /// Sets the <see cref="CurrentCulture"/> to the specified <paramref name="availableCulture"/> and informs about the changes via <see cref="OnStaticPropertyChanged"/> method.
        /// </summary>
        /// <param name="availableCulture">The available culture to switch to. May not be <see langword="null"/>.</param>
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "It's for tracing.")]
        private static void DoSetCurrentCulture(LantavoCultureWrapper availableCulture)
        {
            // Setting the same wrapper again does nothing: no trace and no event. Only a real
            // change notifies listeners.
            if (!ReferenceEquals(_currentCulture, availableCulture))
            {
                var oldCurrentCultureName = (_currentCulture?.Culture?.Name ?? "null");
                var newCurrentCultureName = (availableCulture?.Culture?.Name ?? "null");

                LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Info, "Switching localization culture from '{0}' to '{1}'.", oldCurrentCultureName, newCurrentCultureName);

                _currentCulture = availableCulture;
                OnStaticPropertyChanged(CurrentCulturePropertyName);
            }
        }

        [SuppressMessage("OptimumCode.Technology.CLRTypes", "CR9000:UseSpecializedCLRTypes", Justification = "Tuple shall be used.")]
        [SuppressMessage("OptimumCode.Readability", "CR0702:AvoidUsingMethodsOfOtherTypes", Justification = "Creates tuple.")]
        private static Tuple<CultureInfo, RegionInfo> GetCurrentCultureAndRegionInfo()
        {
            // Clears cached culture data so the values read next reflect the current system
            // settings.
            CultureInfo.InstalledUICulture.ClearCachedData();
            var currentCultureInfo = CultureInfo.CurrentCulture;
            var currentRegionInfo = RegionInfo.CurrentRegion;
            return new Tuple<CultureInfo, RegionInfo>(currentCultureInfo, currentRegionInfo);
        }
        #endregion localization via battle-tested strings
    }
}
