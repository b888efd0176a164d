/*
 * Shows a localized On or Off text for a Boolean or a mirroring value, and an empty string for
 * anything else.
 */
using System;
using System.Windows.Data;
using De.Lantavo.Common;

namespace De.Lantavo.Common.Localization
{
    public sealed class OnOffBinding : LantavoPathBaseBinding
    {
        /// <summary>
        /// One converter is shared by every instance, since the conversion reads no instance state.
        /// </summary>
        static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<object, string>(ToLocalizedString, null);

        public OnOffBinding()
        : base(null, CurrentCultureBindingOneWay)
        {
            Converter = _converter;
        }

        static String ToLocalizedString(Object value)
        {
            var result = String.Empty;
            // Stays null for unsupported inputs, which leaves the result empty.
            Boolean? on = null;

            if (value != null)
            {
                if (value is Boolean)
                {
                    var boolean = (Boolean)value;
                    on = boolean;
                }
                else if (value is LantavoMirroring mirroring)
                {
                    switch (mirroring)
                    {
                        case LantavoMirroring.None:
                            on = false;
                            break;
                        case LantavoMirroring.Horizontal:
                            on = true;
                            break;
                        // Mirroring values other than None and Horizontal leave the state unset,
                        // so they produce an empty string.
                        default:
                            break;
                    }
                }
            }

            if (on != null)
            {
                result = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(on.Value ? "_Generic_On"
                                                                                                  : "_Generic_Off");
            }

            return result;
        }

    }

}
