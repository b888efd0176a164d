/*
 * Wraps the string table embedded in this assembly. One ResourceManager is made on first use and
 * kept in a static field. Each property below looks up its key anew on every read, using the
 * culture in Culture. So changing Culture at run time changes what the next read returns, without
 * a restart or a cache reset. The keys group into trace and exception texts, notification, common,
 * legacy and stamp placeholder names, and unit symbols.
 */
using System.Globalization;
using System.Resources;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Strings of LantavoCommonResource.resx (embedded as
    /// "De.Lantavo.Common.LantavoCommonResource.resources"): trace/exception texts, placeholder
    /// names and unit symbols.
    /// </summary>
    public static class LantavoCommonResource
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs; after that it holds the one instance
        /// all properties share.
        /// </summary>
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                // Created on the first read and reused after. The base name must match the
                // embedded resource name without its ".resources" suffix; otherwise each GetString
                // call throws MissingManifestResourceException once no fallback resource set is
                // found.
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("De.Lantavo.Common.LantavoCommonResource", typeof(LantavoCommonResource).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// Static, so one setting applies to every thread. While it is null, GetString uses the
        /// calling thread's CurrentUICulture. A culture without its own entry falls back along its
        /// parent cultures to the neutral strings, e.g. "de-AT" to "de" to neutral.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property passes its own name as the key, so renaming a property without renaming
        /// the resx entry leaves the key unchanged. A key absent from every resource set makes the
        /// property return null rather than throw.
        /// </summary>
        public static string CannotReadKey => ResourceManager.GetString("CannotReadKey", Culture);
        public static string GraphicsCoresRemaining => ResourceManager.GetString("GraphicsCoresRemaining", Culture);
        public static string MethodMemberNull => ResourceManager.GetString("MethodMemberNull", Culture);
        public static string ScannerInfoXmlNotValid => ResourceManager.GetString("ScannerInfoXmlNotValid", Culture);
        public static string SingletonAlreadyInitialized => ResourceManager.GetString("SingletonAlreadyInitialized", Culture);
        public static string SingletonNotInitialized => ResourceManager.GetString("SingletonNotInitialized", Culture);
        /// <summary>
        /// The format string for notification placeholders; the three names that follow are
        /// notification placeholder names.
        /// </summary>
        public static string NotificationPlaceholder_Format => ResourceManager.GetString("NotificationPlaceholder_Format", Culture);
        public static string NotificationPlaceholder_EventMessage_Name => ResourceManager.GetString("NotificationPlaceholder_EventMessage_Name", Culture);
        public static string NotificationPlaceholder_ScanCount_Name => ResourceManager.GetString("NotificationPlaceholder_ScanCount_Name", Culture);
        public static string NotificationPlaceholder_ScanLength_Name => ResourceManager.GetString("NotificationPlaceholder_ScanLength_Name", Culture);
        /// <summary>
        /// Names of placeholders shared across features: two accounting tags, counters A to G, date
        /// and time values, job and printer values, and the total run.
        /// </summary>
        public static string CommonPlaceholder_AccountingTagOne_Name => ResourceManager.GetString("CommonPlaceholder_AccountingTagOne_Name", Culture);
        public static string CommonPlaceholder_AccountingTagTwo_Name => ResourceManager.GetString("CommonPlaceholder_AccountingTagTwo_Name", Culture);
        public static string CommonPlaceholder_CounterA_Name => ResourceManager.GetString("CommonPlaceholder_CounterA_Name", Culture);
        /// <summary>
        /// Each counter from A to G has a name entry and a separate name entry for its unit.
        /// Changing a counter's naming means updating both resx keys.
        /// </summary>
        public static string CommonPlaceholder_CounterAUnit_Name => ResourceManager.GetString("CommonPlaceholder_CounterAUnit_Name", Culture);
        public static string CommonPlaceholder_CounterB_Name => ResourceManager.GetString("CommonPlaceholder_CounterB_Name", Culture);
        public static string CommonPlaceholder_CounterBUnit_Name => ResourceManager.GetString("CommonPlaceholder_CounterBUnit_Name", Culture);
        public static string CommonPlaceholder_CounterC_Name => ResourceManager.GetString("CommonPlaceholder_CounterC_Name", Culture);
        public static string CommonPlaceholder_CounterCUnit_Name => ResourceManager.GetString("CommonPlaceholder_CounterCUnit_Name", Culture);
        public static string CommonPlaceholder_CounterD_Name => ResourceManager.GetString("CommonPlaceholder_CounterD_Name", Culture);
        public static string CommonPlaceholder_CounterDUnit_Name => ResourceManager.GetString("CommonPlaceholder_CounterDUnit_Name", Culture);
        public static string CommonPlaceholder_CounterE_Name => ResourceManager.GetString("CommonPlaceholder_CounterE_Name", Culture);
        public static string CommonPlaceholder_CounterEUnit_Name => ResourceManager.GetString("CommonPlaceholder_CounterEUnit_Name", Culture);
        public static string CommonPlaceholder_CounterF_Name => ResourceManager.GetString("CommonPlaceholder_CounterF_Name", Culture);
        public static string CommonPlaceholder_CounterFUnit_Name => ResourceManager.GetString("CommonPlaceholder_CounterFUnit_Name", Culture);
        public static string CommonPlaceholder_CounterG_Name => ResourceManager.GetString("CommonPlaceholder_CounterG_Name", Culture);
        public static string CommonPlaceholder_CounterGUnit_Name => ResourceManager.GetString("CommonPlaceholder_CounterGUnit_Name", Culture);
        public static string CommonPlaceholder_CurrentDate_Name => ResourceManager.GetString("CommonPlaceholder_CurrentDate_Name", Culture);
        public static string CommonPlaceholder_CurrentTime_Name => ResourceManager.GetString("CommonPlaceholder_CurrentTime_Name", Culture);
        public static string CommonPlaceholder_DateTime_Name => ResourceManager.GetString("CommonPlaceholder_DateTime_Name", Culture);
        public static string CommonPlaceholder_JobTicket_Name => ResourceManager.GetString("CommonPlaceholder_JobTicket_Name", Culture);
        public static string CommonPlaceholder_JobUser_Name => ResourceManager.GetString("CommonPlaceholder_JobUser_Name", Culture);
        public static string CommonPlaceholder_PrinterIp_Name => ResourceManager.GetString("CommonPlaceholder_PrinterIp_Name", Culture);
        public static string CommonPlaceholder_PrinterName_Name => ResourceManager.GetString("CommonPlaceholder_PrinterName_Name", Culture);
        public static string CommonPlaceholder_PrinterSerialNumber_Name => ResourceManager.GetString("CommonPlaceholder_PrinterSerialNumber_Name", Culture);
        public static string CommonPlaceholder_TotalRun_Name => ResourceManager.GetString("CommonPlaceholder_TotalRun_Name", Culture);
        /// <summary>
        /// Names of the legacy placeholders for debug, job description, job number and user name.
        /// </summary>
        public static string LegacyPlaceholder_Debug_Name => ResourceManager.GetString("LegacyPlaceholder_Debug_Name", Culture);
        public static string LegacyPlaceholder_JobDescription_Name => ResourceManager.GetString("LegacyPlaceholder_JobDescription_Name", Culture);
        public static string LegacyPlaceholder_JobNumber_Name => ResourceManager.GetString("LegacyPlaceholder_JobNumber_Name", Culture);
        public static string LegacyPlaceholder_UserName_Name => ResourceManager.GetString("LegacyPlaceholder_UserName_Name", Culture);
        /// <summary>
        /// Names of the stamp placeholders for file name, page number and source page number.
        /// </summary>
        public static string StampPlaceholder_FileName_Name => ResourceManager.GetString("StampPlaceholder_FileName_Name", Culture);
        public static string StampPlaceholder_PageNumber_Name => ResourceManager.GetString("StampPlaceholder_PageNumber_Name", Culture);
        public static string StampPlaceholder_SourcePageNumber_Name => ResourceManager.GetString("StampPlaceholder_SourcePageNumber_Name", Culture);
        /// <summary>
        /// Unit symbols for lengths (decimeter, feet, meter), areas (square decimeter, square feet,
        /// square meter) and plain counts. Like every property here, they are resolved per read
        /// through Culture, so a symbol can differ by language.
        /// </summary>
        public static string Units_Decimeter_UnitSymbol => ResourceManager.GetString("Units_Decimeter_UnitSymbol", Culture);
        public static string Units_Feet_UnitSymbol => ResourceManager.GetString("Units_Feet_UnitSymbol", Culture);
        public static string Units_Meter_UnitSymbol => ResourceManager.GetString("Units_Meter_UnitSymbol", Culture);
        public static string Units_NumberOf_UnitSymbol => ResourceManager.GetString("Units_NumberOf_UnitSymbol", Culture);
        public static string Units_SquareDecimeter_UnitSymbol => ResourceManager.GetString("Units_SquareDecimeter_UnitSymbol", Culture);
        public static string Units_SquareFeet_UnitSymbol => ResourceManager.GetString("Units_SquareFeet_UnitSymbol", Culture);
        public static string Units_SquareMeter_UnitSymbol => ResourceManager.GetString("Units_SquareMeter_UnitSymbol", Culture);
    }
}
