using System.Globalization;
using System.Threading;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>Localizes the texts of the Infragistics controls, which follow the user interface culture.</summary>
    public static class LantavoLocalizationForInfragistics
    {
        /// <summary>Sets the user interface culture (of this thread and of new threads) to the current localization culture.</summary>
        public static void LocalizeByCurrentCulture()
        {
            var culture = LantavoLocalization.CurrentCulture.Culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
