/*
 * Builds a table that maps placeholder names to text values taken from a printer, its network
 * setting, a scan counter, job data and the current time, then replaces each "{name}" in a text
 * with its value. ExpandText fills the table through the virtual FillPlaceholderExpansion on its
 * first call, and derived classes can override that method to add their own entries. A source that
 * is null is skipped, so its placeholders are left in the text unexpanded. After the plain
 * replacement, the date and time placeholders written with a format suffix, "{name:format}", are
 * replaced using the moment of the current call.
 */
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// A base container for expanding placeholders.
    /// </summary>
    public abstract class LantavoBasePlaceholderExpander
    {
        /// <summary>
        /// Gets the printer.
        /// </summary>
        /// <value>
        /// The printer.
        /// </value>
        protected LantavoInstalledPrinter Printer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the job data.
        /// </summary>
        /// <value>
        /// The job data.
        /// </value>
        protected ILantavoBasicJobData JobData
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the network setting.
        /// </summary>
        /// <value>
        /// The network setting.
        /// </value>
        protected LantavoNetworkSetting NetworkSetting
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the expanded placeholders.
        /// </summary>
        /// <value>
        /// The expanded placeholders.
        /// </value>
        protected Dictionary<string, string> ExpandedPlaceholders
        {
            // Keys are bare placeholder names and ExpandText adds the braces when it replaces
            // them. The table stays empty until the first ExpandText call.
            get;
            private set;
        }

        /// <summary>
        /// Gets the current culture.
        /// </summary>
        /// <value>
        /// The current culture.
        /// </value>
        protected CultureInfo CurrentCulture
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the scan counter.
        /// </summary>
        /// <value>
        /// The scan counter.
        /// </value>
        protected LantavoScanCounter ScanCounter
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoBasePlaceholderExpander"/> class.
        /// </summary>
        /// <param name="printer">The <see cref="LantavoInstalledPrinter"/> instance.</param>
        /// <param name="networkSetting">The <see cref="LantavoNetworkSetting"/> instance.</param>
        /// <param name="jobData">The <see cref="ILantavoBasicJobData"/> instance.</param>
        /// <param name="scanCounter">The <see cref="LantavoScanCounter"/> instance.</param>
        /// <param name="currentCulture">The current culture.</param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="currentCulture"/> is null.
        /// </exception>
        protected LantavoBasePlaceholderExpander(LantavoInstalledPrinter printer, LantavoNetworkSetting networkSetting, ILantavoBasicJobData jobData, LantavoScanCounter scanCounter, CultureInfo currentCulture)
        {
            // Printer, network setting, job data and scan counter may each be null and are not
            // checked; only the culture is required.
            this.Printer = printer;
            this.NetworkSetting = networkSetting;
            this.JobData = jobData;
            this.CurrentCulture = currentCulture ?? throw new ArgumentNullException(nameof(currentCulture));
            this.ScanCounter = scanCounter;

            // Starting with an empty table is what makes ExpandText fill it on first use.
            ExpandedPlaceholders = new Dictionary<string, string>();
        }

        /// <summary>
        /// Converts the enum <see cref="LantavoMeterUnit"/> to a string representation.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The string representation of the <see cref="LantavoMeterUnit"/>.
        /// </returns>
        private static string MeterUnitToString(long value)
        {
            // Any value that matches none of the cases below, including numbers outside the enum,
            // falls through to this empty symbol instead of throwing.
            string unitSymbol = string.Empty;

            // The long is cast straight to the enum, so the raw unit number from the printer
            // counter selects the case.
            switch ((LantavoMeterUnit)value)
            {
                case LantavoMeterUnit.Meter:
                    unitSymbol = LantavoCommonResource.Units_Meter_UnitSymbol;
                    break;
                case LantavoMeterUnit.Decimeter:
                    unitSymbol = LantavoCommonResource.Units_Decimeter_UnitSymbol;
                    break;
                case LantavoMeterUnit.SquareMeter:
                    unitSymbol = LantavoCommonResource.Units_SquareMeter_UnitSymbol;
                    break;
                case LantavoMeterUnit.SquareDecimeter:
                    unitSymbol = LantavoCommonResource.Units_SquareDecimeter_UnitSymbol;
                    break;
                case LantavoMeterUnit.NumberOfSheets:
                    unitSymbol = LantavoCommonResource.Units_NumberOf_UnitSymbol;
                    break;
                case LantavoMeterUnit.Feet:
                    unitSymbol = LantavoCommonResource.Units_Feet_UnitSymbol;
                    break;
                case LantavoMeterUnit.SquareFeet:
                    unitSymbol = LantavoCommonResource.Units_SquareFeet_UnitSymbol;
                    break;
                default:
                    break;
            }

            return unitSymbol;
        }

        /// <summary>
        /// Expands the DateTime placeholders with format extension.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="variable">The variable placeholder variable string.</param>
        /// <param name="value">The date time value.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The expanded text.
        /// </returns>
        private static string FormattedDateTimeReplacement(string text, string variable, DateTime value, IFormatProvider culture)
        {
            // Matches the variable, a colon, then everything up to the next closing brace; for a
            // variable X, "{X:yyyy-MM}" is matched and "yyyy-MM" becomes the format.
            Regex regex = new Regex("{" + variable + ":[^}]*}");
            var expanded = text;

            // Matches come from the input text while replacements go into the running result, so
            // identical matches are all replaced on the first pass and later passes find nothing
            // left.
            foreach (Match match in regex.Matches(text))
            {
                // STF/SSI don`t like it that way...
                var formatExtension = match.Value.Replace("{" + variable + ":", string.Empty);
                // Removing the "{variable:" prefix leaves the format plus its trailing brace; this
                // cuts off that last '}'.
                formatExtension = formatExtension.Remove(formatExtension.Length - 1);
                // DateTime.ToString throws FormatException for an unknown one-letter standard
                // format such as "Q", so a bad suffix in the text aborts the expansion.
                expanded = expanded.Replace(match.Value, value.ToString(formatExtension, culture));
            }

            return expanded;
        }

        /// <summary>
        /// Fills the placeholder expansion.
        /// </summary>
        /// <param name="dateTimeNow">The date time now.</param>
        protected virtual void FillPlaceholderExpansion(DateTime dateTimeNow)
        {
            // printer dependent placeholders
            if (Printer != null)
            {
                // Printer.PrinterStateInfo and PrinterSpecific are read without checks whenever a
                // printer is set; only this final object is tested for null below.
                var prinerSpecObject = Printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;

                // base
                ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_PrinterName_Name] = Printer.DisplayName;

                // Without product info the serial-number placeholder is not added, so it stays as
                // literal text after expansion.
                if (Printer.PrinterStateInfo.ProductInfo != null)
                {
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_PrinterSerialNumber_Name] = Printer.PrinterStateInfo.ProductInfo.SerialNumber;
                }

                // counters
                if (prinerSpecObject != null)
                {
                    // The A to G counter values are formatted with CurrentCulture, so separators
                    // follow the user's culture.
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterA_Name] = prinerSpecObject.Counter.CounterA.Value.ToString(CurrentCulture);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterB_Name] = prinerSpecObject.Counter.CounterB.Value.ToString(CurrentCulture);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterC_Name] = prinerSpecObject.Counter.CounterC.Value.ToString(CurrentCulture);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterD_Name] = prinerSpecObject.Counter.CounterD.Value.ToString(CurrentCulture);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterE_Name] = prinerSpecObject.Counter.CounterE.Value.ToString(CurrentCulture);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterF_Name] = prinerSpecObject.Counter.CounterF.Value.ToString(CurrentCulture);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterG_Name] = prinerSpecObject.Counter.CounterG.Value.ToString(CurrentCulture);

                    // Each counter also gets a unit placeholder holding the localized symbol, or
                    // empty text for an unknown unit.
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterAUnit_Name] = MeterUnitToString(prinerSpecObject.Counter.CounterA.Unit);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterBUnit_Name] = MeterUnitToString(prinerSpecObject.Counter.CounterB.Unit);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterCUnit_Name] = MeterUnitToString(prinerSpecObject.Counter.CounterC.Unit);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterDUnit_Name] = MeterUnitToString(prinerSpecObject.Counter.CounterD.Unit);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterEUnit_Name] = MeterUnitToString(prinerSpecObject.Counter.CounterE.Unit);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterFUnit_Name] = MeterUnitToString(prinerSpecObject.Counter.CounterF.Unit);
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterGUnit_Name] = MeterUnitToString(prinerSpecObject.Counter.CounterG.Unit);

                    // total counter placeholder is printer dependent too
                    ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_TotalRun_Name] = prinerSpecObject.Counter.TotalCounter.ToString(CurrentCulture);
                }
            }

            // network dependent placeholders
            if (NetworkSetting != null)
            {
                // The IP address is copied as stored, with no formatting.
                ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_PrinterIp_Name] = NetworkSetting.IpAddress;
            }

            // scan counter dependent placeholders
            if (ScanCounter != null)
            {
                // The scan count is formatted with the current culture, like the printer counters.
                ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_ScanCount_Name] = ScanCounter.Count.ToString(CurrentCulture);

                // The length unit system is chosen from the culture, and RunLength is converted
                // from the standard unit into it before formatting.
                var unitsInfo = LantavoConversion.GetFallbackSystem(CurrentCulture);

                ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_ScanLength_Name] =
                    unitsInfo.Length.MakeValueStringFromStandard(ScanCounter.RunLength, false, CurrentCulture);
            }

            // not dependend
            ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_DateTime_Name] = dateTimeNow.ToString(CurrentCulture.DateTimeFormat.FullDateTimePattern, CurrentCulture);
            // The full date-time pattern is used above; these entries use the short date and short
            // time patterns, so under en-US the date follows "M/d/yyyy".
            ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CurrentDate_Name] = dateTimeNow.ToString(CurrentCulture.DateTimeFormat.ShortDatePattern, CurrentCulture);
            ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CurrentTime_Name] = dateTimeNow.ToString(CurrentCulture.DateTimeFormat.ShortTimePattern, CurrentCulture);

            // job dependent placeholders
            if (JobData != null)
            {
                // The job id is formatted with the current culture.
                ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_JobTicket_Name] = JobData.Id.ToString(CurrentCulture);
                ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_JobUser_Name] = JobData.JobOwner;
                ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_AccountingTagOne_Name] = JobData.AccountingProject;
                ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_AccountingTagTwo_Name] = JobData.AccountingDepartment;

                // legacy names
                ExpandedPlaceholders[LantavoCommonResource.LegacyPlaceholder_UserName_Name] = ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_JobUser_Name];
                // Legacy names copy values already stored under the current names, so these lines
                // must stay after the four assignments above.
                ExpandedPlaceholders[LantavoCommonResource.LegacyPlaceholder_JobNumber_Name] = ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_AccountingTagOne_Name];
                ExpandedPlaceholders[LantavoCommonResource.LegacyPlaceholder_JobDescription_Name] = ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_AccountingTagTwo_Name];
                // The legacy debug placeholder always expands to empty text.
                ExpandedPlaceholders[LantavoCommonResource.LegacyPlaceholder_Debug_Name] = string.Empty;
            }
        }

        /// <summary>
        /// Expands the text at runtime.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>
        /// The expanded text.
        /// </returns>
        public string ExpandText(string text)
        {
            // A single timestamp serves both the table fill and the formatted date replacements of
            // this call.
            var now = DateTime.Now;

            // The three date and time entries are always added, so the table is filled exactly
            // once. On later calls the plain date and time placeholders keep the value from the
            // first call, while the formatted ones below use the new time.
            if (!ExpandedPlaceholders.Any())
            {
                this.FillPlaceholderExpansion(now);
            }

            var expanded = text;

            foreach (var placeholder in ExpandedPlaceholders)
            {
                // Replacement is literal and case-sensitive. A null value, such as a missing job
                // owner, removes the placeholder, since string.Replace treats a null replacement
                // as empty.
                expanded = expanded.Replace("{" + placeholder.Key + "}", placeholder.Value);
            }

            // Plain "{name}" forms are already gone by this point, so these calls handle only
            // "{name:format}" forms, each formatted from the current time in the current culture.
            expanded = FormattedDateTimeReplacement(expanded, LantavoCommonResource.CommonPlaceholder_DateTime_Name, now, CurrentCulture);
            expanded = FormattedDateTimeReplacement(expanded, LantavoCommonResource.CommonPlaceholder_CurrentDate_Name, now, CurrentCulture);
            expanded = FormattedDateTimeReplacement(expanded, LantavoCommonResource.CommonPlaceholder_CurrentTime_Name, now, CurrentCulture);

            return expanded;
        }
    }
}
