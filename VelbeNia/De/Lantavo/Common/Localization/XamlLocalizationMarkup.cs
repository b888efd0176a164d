using System;
using System.Windows.Markup;
using System.Windows.Data;
using De.Lantavo.Common;

namespace De.Lantavo.Common.Localization {
    /// <summary>Base class for XAML markups, that translate to XAML binding expressions for a localization [De.Lantavo.Common.LantavoLocalizationPurpose] and a localization context [De.Lantavo.Common.LantavoLocalizationContext]</summary>
    public abstract class PurposeBaseExtension : LocalizationBaseExtension {
        /// <summary>Default context for resolution</summary>
        const LantavoLocalizationContext _context = LantavoLocalizationContext.Generic;

        /// <summary>The purpose for resolution</summary>
        protected LantavoLocalizationPurpose Purpose { get; private set; }

        /// <summary>The context for resolution</summary>
        public LantavoLocalizationContext Context { get; set; }

        /// <summary>Constructor for this base class</summary>
        /// <param name="purpose">The purpose for resolution</param>
        protected PurposeBaseExtension(LantavoLocalizationPurpose purpose) {
            // Purpose has a private setter and is fixed by each derived class through this
            // constructor. Markup cannot override it, so a HeaderFor extension always resolves
            // with the Header purpose.
            Purpose = purpose;
            // Markup that omits the Context attribute resolves in the generic context. A value set
            // in XAML replaces this one after construction.
            Context = LantavoLocalizationContext.Generic;
        }
    }

    /// <summary>Base class for XAML markups, that translate to XAML binding expressions for a localization [De.Lantavo.Common.LantavoLocalizationPurpose], but refer to a specific [De.Lantavo.Common.LantavoLocalizationSpecialButton]</summary>
    public abstract class PurposeForSpecialButtonExtension : PurposeBaseExtension {
        /// <summary>The button for non-standard buttons</summary>
        public LantavoLocalizationSpecialButton Button { get; set; }

        /// <summary>Constructor for this base class</summary>
        /// <param name="purpose">The purpose for resolution</param>
        protected PurposeForSpecialButtonExtension(LantavoLocalizationPurpose purpose) : base(purpose) {
            // Without an explicit Button attribute, key resolution runs with None rather than with
            // a specific non-standard button.
            Button = LantavoLocalizationSpecialButton.None;
        }

        /// <summary>Calculate the resource key and the hint for the resource key</summary>
        /// <returns>Tuple with resource key as item1 and hint for resource key as item 2</returns>
        protected sealed override Tuple<string, string> GetResourceKeyAndHint() {
            // Key and hint are computed here rather than in the constructor because XAML calls the
            // default constructor first and only then assigns Button and Context from the markup
            // attributes. Computing earlier would always see the defaults None and Generic.
            String resourceKey = LantavoLocalization.GetResourceKeyForButton(Button, Purpose, Context);
            // The hint must be built from exactly the same Button, Purpose and Context as the key,
            // so that it describes the key it accompanies. Change both calls together.
            String resourceKeyHint = LantavoLocalizationReport.GetResourceKeyHintForButton(Button, Purpose, Context);
            // The order is fixed by the base class contract: Item1 holds the resource key and
            // Item2 holds the hint for that key.
            return new Tuple<string, string>(resourceKey, resourceKeyHint);
        }

        /// <summary>Generate a debug output for this object</summary>
        /// <returns>The debug output</returns>
        public override string ToString() {
            // Invariant formatting keeps the debug text the same under every UI culture. The
            // output is the base description followed by the button in brackets, such as "...
            // [None]".
            return LantavoNewToolsPortable.InvariantFormat("{0} [{1}]", base.ToString(), Button);
        }
    }

    /// <summary>Markup extension to be used for XAML localization of property (e. g. columns) and groupby (e. g. group of users) headers</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class HeaderForExtension : PurposeForMemberExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Header;

        /// <summary>Default constructor</summary>
        public HeaderForExtension() : base(LantavoLocalizationPurpose.Header) {
        }
    }

    /// <summary>Markup extension to be used for XAML localization of tile headers</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class HeaderForTileExtension : PurposeForTileExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Header;

        /// <summary>Default constructor</summary>
        public HeaderForTileExtension() : base(LantavoLocalizationPurpose.Header) {
        }
    }

    /// <summary>Markup extension to be used for XAML localization of property (e. g. columns) and groupby (e. g. group of users) header captions</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class LabelForExtension : PurposeForMemberExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Label;

        /// <summary>Default constructor</summary>
        public LabelForExtension() : base(LantavoLocalizationPurpose.Label) {
        }
    }

    /// <summary>Markup extension to be used for XAML localization of tile labels</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class LabelForTileExtension : PurposeForTileExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Label;

        /// <summary>Default constructor</summary>
        public LabelForTileExtension() : base(LantavoLocalizationPurpose.Label) {
        }
    }

    /// <summary>Markup extension to be used for XAML localization of buttons</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class LabelForButtonExtension : PurposeForButtonExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Label;

        /// <summary>Default constructor</summary>
        public LabelForButtonExtension() : base(LantavoLocalizationPurpose.Label) {
        }
    }

    /// <summary>Markup extension to be used for XAML localization of non-standard buttons</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class LabelForSpecialButtonExtension : PurposeForSpecialButtonExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Label;

        /// <summary>Default constructor</summary>
        public LabelForSpecialButtonExtension() : base(LantavoLocalizationPurpose.Label) {
        }
    }

    /// <summary>Markup extension to be used for XAML localization of enumeration values</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class NameForEnumExtension : PurposeForEnumExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Name;

        /// <summary>Default constructor</summary>
        public NameForEnumExtension() : base(LantavoLocalizationPurpose.Name) {
        }
    }

    /// <summary>Markup extension to be used for XAML localization of Property's general tooltips</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class TooltipForExtension : PurposeForMemberExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Tooltip;

        /// <summary>Default constructor</summary>
        public TooltipForExtension() : base(LantavoLocalizationPurpose.Tooltip) {
        }
    }

    /// <summary>Markup extension to be used for buttons' tooltips</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class TooltipForButtonExtension : PurposeForButtonExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Tooltip;

        /// <summary>Default constructor</summary>
        public TooltipForButtonExtension() : base(LantavoLocalizationPurpose.Tooltip) {
        }
    }

    /// <summary>Markup extension to be used for editors' watermarks</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class WatermarkForExtension : PurposeForMemberExtension {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Watermark;

        /// <summary>Default constructor</summary>
        public WatermarkForExtension() : base(LantavoLocalizationPurpose.Watermark) {
        }
    }

    /// <summary>Used for localizing enum values</summary>
    public sealed class NameForEnumBinding : PurposeForEnumBinding {
        /// <summary>Needed for Intellisense workarounds</summary>
        const LantavoLocalizationPurpose _purpose = LantavoLocalizationPurpose.Name;

        /// <summary>Default constructor</summary>
        public NameForEnumBinding() : base(LantavoLocalizationPurpose.Name) {
        }
    }

    /// <summary>Used for localizing number/length combinations</summary>
    public sealed class LengthStringBinding : LantavoPathBaseBinding {
        /// <summary>LantavoPathBaseBinding definition for this class</summary>
        static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<double, string>(LantavoConversionTools.MakeLengthString, LantavoConversionTools.ParseLengthString);

        /// <summary>Constructor for this class</summary>
        public LengthStringBinding() :
        base(null, new Binding[] { CurrentSystemBindingOneWay, CurrentCultureBindingOneWay }) {
            // The converter instance is static and shared by every LengthStringBinding, so it must
            // not hold per-binding state. The base receives the current measurement system and
            // culture as extra one-way bindings, so the converter sees them next to the bound
            // value and the multi-binding re-evaluates when either changes. MakeLengthString turns
            // the double into display text under those settings, and ParseLengthString turns
            // edited text back into a double for two-way use.
            Converter = _converter;
        }
    }
}
