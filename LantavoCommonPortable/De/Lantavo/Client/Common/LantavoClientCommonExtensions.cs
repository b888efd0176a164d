/*
 * Turns printer, finisher, scanner and cartridge state flags into an icon state or a localized,
 * comma-separated status text, and filters list entries by privacy against the signed-in user.
 * GetPrinterStateString collects messages into one list in a fixed order. It mostly does this
 * through the two AddIfPresent overloads, which look up the localized enum text for each flag that
 * is set. A list that stays empty falls back to a localized "ready" text. GetTonerStateString does
 * the same for cartridge errors and otherwise formats the fill level through GetLocalizedFraction.
 * Both AllowedByAuthentication overloads apply one rule: public entries pass, and private ones
 * pass only when their user sid equals the authenticated user's sid.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

#endregion

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Extensions for printer state display and list entry filtering.
    /// </summary>
    public static class LantavoClientCommonExtensions
    {
        /// <summary>
        /// Gets the printer state icon status.
        /// </summary>
        /// <param name="printerErrors">The printer errors.</param>
        /// <param name="printerActivities">The printer activities.</param>
        /// <returns></returns>
        public static IconState GetPrinterStateIconStatus(LantavoPrinterErrors printerErrors,
            LantavoPrinterActivities printerActivities)
        {
            // Any error value other than None, including errors this method never names, wins over
            // every activity, so an erroring printer shows Offline even while it is processing.
            if (printerErrors != LantavoPrinterErrors.None)
            {
                return IconState.Offline;
            }

            // HasFlag is true only when every bit of the tested flag is set. This group is checked
            // before the power-saving group, so a printer that reports both Processing and
            // OnPowerSaving shows WarmingUp.
            if (printerActivities.HasFlag(LantavoPrinterActivities.Processing)
                || printerActivities.HasFlag(LantavoPrinterActivities.WarmUp)
                || printerActivities.HasFlag(LantavoPrinterActivities.Service)
                || printerActivities.HasFlag(LantavoPrinterActivities.BootingUp)
                || printerActivities.HasFlag(LantavoPrinterActivities.PowerUp))
            {
                return IconState.WarmingUp;
            }

            if (printerActivities.HasFlag(LantavoPrinterActivities.OnPowerSaving)
                || printerActivities.HasFlag(LantavoPrinterActivities.ShuttingDown))
            {
                return IconState.SleepMode;
            }

            // Reached with no errors and none of the seven listed activities; warnings are never
            // looked at here, so a printer with only warnings still shows Ready.
            return IconState.Ready;
        }

        /// <summary>
        /// Gets the string from the printer state.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="printerErrors">The printer errors.</param>
        /// <param name="printerWarnings">The printer warnings.</param>
        /// <param name="printerActivities">The printer activities.</param>
        /// <param name="folderErrors">The folder errors.</param>
        /// <param name="folderActivities">The folder activities.</param>
        /// <param name="stackerErrors">The stacker errors.</param>
        /// <param name="codeError">The printer code error.</param>
        /// <param name="codeDoorOpen">The code door open.</param>
        /// <param name="codePaperJam">The code paper jam.</param>
        /// <param name="codeWarning">The code warning.</param>
        /// <param name="codeToner">The code toner.</param>
        /// <param name="scannerStateInfo">The scanner state info.</param>
        /// <param name="breakLines">if set to <c>true</c> break lines between status improvements.</param>
        /// <returns></returns>
        public static string GetPrinterStateString(
            CultureInfo culture,
            LantavoPrinterErrors printerErrors,
            LantavoPrinterWarnings printerWarnings,
            LantavoPrinterActivities printerActivities,
            LantavoFinishingDeviceErrors folderErrors,
            LantavoFinishingDeviceActivity folderActivities,
            LantavoFinishingDeviceErrors stackerErrors,
            long codeError,
            long codeDoorOpen,
            long codePaperJam,
            long codeWarning,
            long codeToner,
            LantavoScannerStateInfo scannerStateInfo,
            bool breakLines)
        {
            
            // Every text below is looked up through the culture, so without one the method returns
            // null instead of a status string.
            if (culture == null)
            {
                return null;
            }

            // Messages are appended in display order: scanner state, printer errors, post-inserter
            // details, warnings, printer activities, then finishing-device activities. The final
            // join keeps that order.
            var retVals = new List<string>();
            // Scanner errors
            if (scannerStateInfo != null)
            {
                // The scanner block is skipped when no scanner state is given; both errors and
                // activities, including Idle, add their own text.
                AddIfPresent(culture, retVals, scannerStateInfo.Errors, LantavoScannerErrors.AuthorizationFailure);
                AddIfPresent(culture, retVals, scannerStateInfo.Errors, LantavoScannerErrors.HardwareIssue);
                AddIfPresent(culture, retVals, scannerStateInfo.Errors, LantavoScannerErrors.TemporarilyUnavailable);
                AddIfPresent(culture, retVals, scannerStateInfo.Errors, LantavoScannerErrors.DeviceBusy);
                AddIfPresent(culture, retVals, scannerStateInfo.Activities, LantavoScannerActivities.Busy);
                AddIfPresent(culture, retVals, scannerStateInfo.Activities, LantavoScannerActivities.Idle);
            }
            // General Printer errors
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.CoverOpen);
            // The error, door-open and paper-jam codes each go to the same helper with their own
            // letter and flag, and it appends to the same list. Only the door and jam calls pass a
            // localization key.
            culture.AddLocalizedOpenApiCodeMessage(retVals, codeError, 'E', false, null);
            culture.AddLocalizedOpenApiCodeMessage(retVals, codeDoorOpen, 'U', true,
                "_EditorString_PrinterStatus");
            culture.AddLocalizedOpenApiCodeMessage(retVals, codePaperJam, 'J', true,
                "_EditorString_PrinterStatus");
            // codeToner is read as a bit mask: bit 0 black, bit 1 cyan, bit 2 magenta, bit 3
            // yellow. For example, codeToner 9 (binary 1001) selects Black and Yellow, in that
            // order; higher bits are ignored.
            var colorantsToReplace = new List<LantavoColorantColor>();
            if ((codeToner & 1) > 0)
            {
                colorantsToReplace.Add(LantavoColorantColor.Black);
            }
            if ((codeToner & 2) > 0)
            {
                colorantsToReplace.Add(LantavoColorantColor.Cyan);
            }
            if ((codeToner & 4) > 0)
            {
                colorantsToReplace.Add(LantavoColorantColor.Magenta);
            }
            if ((codeToner & 8) > 0)
            {
                colorantsToReplace.Add(LantavoColorantColor.Yellow);
            }
            // ColorantTray is added before any colorant message, independent of the toner code.
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.ColorantTray);
            // When the code names colors, the generic Colorant text is replaced by the
            // replace-toner text. That text is added only if the Colorant error flag is also set,
            // so colors without the flag add nothing. Without colors, the generic Colorant text
            // appears if the flag is set.
            if (colorantsToReplace.Any())
            {
                // Each selected color is localized separately. For Black and Yellow the joined
                // argument becomes the two localized names separated by ", ", which fills the
                // format item of the replace-toner text.
                var colors = colorantsToReplace.Select(x => culture.GetLocalizedStringForEnum(x, LantavoLocalizationPurpose.Content, LantavoLocalizationContext.General));
                var color = string.Join(", ", colors);
                if (printerErrors.HasFlag(LantavoPrinterErrors.Colorant))
                {
                    retVals.Add(string.Format(culture, culture.GetLocalizedStringForKey("_EditorString_ReplaceToner"), color));
                }
            }
            else
            {
                AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.Colorant);
            }
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.InputTray);
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.Hardware);
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.Identification);
            // The OutputTray error text is added only when codeError is 0; with any nonzero error
            // code it is left out.
            if (codeError == 0)
            {
                AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.OutputTray);
            }
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.Connection);
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.Pad);
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.LowPaper);
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.NoPaper);
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.LowToner);
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.NoToner);
            AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.DoorOpen);

            // Postinserter errors
            if (printerErrors.HasFlag(LantavoPrinterErrors.PostInserterError))
            {
                // Now we merely have a more detailed description for the status of the postinserter.
                if (stackerErrors != LantavoFinishingDeviceErrors.None)
                {
                    // The three-argument form tests one flag but takes the text from a different
                    // enum value, here the matching LantavoStackerDeviceError member.
                    AddIfPresent(culture, retVals, stackerErrors, LantavoFinishingDeviceErrors.StackerHighSensorError, LantavoStackerDeviceError.HighSensorError);
                    AddIfPresent(culture, retVals, stackerErrors, LantavoFinishingDeviceErrors.StackerLowSensorError, LantavoStackerDeviceError.LowSensorError);
                    AddIfPresent(culture, retVals, stackerErrors, LantavoFinishingDeviceErrors.StackerMotorError, LantavoStackerDeviceError.MotorError);
                    AddIfPresent(culture, retVals, stackerErrors, LantavoFinishingDeviceErrors.StackerPusherMotorError, LantavoStackerDeviceError.PusherMotorError);
                    AddIfPresent(culture, retVals, stackerErrors, LantavoFinishingDeviceErrors.StackerPusherHomeSensorError, LantavoStackerDeviceError.PusherHomeSensorError);
                    // GenericFinisher on the stacker is shown with the PostInserterError text
                    // rather than its own.
                    AddIfPresent(culture, retVals, stackerErrors, LantavoFinishingDeviceErrors.GenericFinisher, LantavoPrinterErrors.PostInserterError);
                }
                // And we don't know why
                else if (folderErrors == LantavoFinishingDeviceErrors.None)
                {
                    AddIfPresent(culture, retVals, printerErrors, LantavoPrinterErrors.PostInserterError, LantavoFinishingDeviceErrors.StackerHighSensorError);
                }
                else
                {
                    // Several folder errors can be set at once, and each adds its own entry in
                    // this order.
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.KeyAlignment);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.MotorDrum);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.KnifeA);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.Cutter);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.KnifeJam);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.PaperJamB);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.PaperJamA);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.ErrorC);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.ErrorD);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.ErrorE);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.EmptyWaste);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.WasteFull);
                    AddIfPresent(culture, retVals, folderErrors, LantavoFinishingDeviceErrors.GenericFinisher, LantavoPrinterErrors.PostInserterError);
                }
            }

            // codeWarning uses the same four-bit color layout as codeToner, and the warning block
            // below mirrors the error block's colorant handling.
            var colorantsWarning = new List<LantavoColorantColor>();
            if ((codeWarning & 1) > 0)
            {
                colorantsWarning.Add(LantavoColorantColor.Black);
            }
            if ((codeWarning & 2) > 0)
            {
                colorantsWarning.Add(LantavoColorantColor.Cyan);
            }
            if ((codeWarning & 4) > 0)
            {
                colorantsWarning.Add(LantavoColorantColor.Magenta);
            }
            if ((codeWarning & 8) > 0)
            {
                colorantsWarning.Add(LantavoColorantColor.Yellow);
            }
            // General Warning errors
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.ColorantTray);
            // As with errors, listed colors replace the generic Colorant warning text, and that
            // text is shown only if the Colorant warning flag is set.
            if (colorantsWarning.Any())
            {
                var colors = colorantsWarning.Select(x => culture.GetLocalizedStringForEnum(x, LantavoLocalizationPurpose.Content, LantavoLocalizationContext.General));
                var color = string.Join(", ", colors);
                if (printerWarnings.HasFlag(LantavoPrinterWarnings.Colorant))
                {
                    retVals.Add(string.Format(culture, culture.GetLocalizedStringForKey("_EditorString_ReplaceToner"), color));
                }
            }
            else
            {
                AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.Colorant);
            }
            // Warnings follow all errors and post-inserter details in the output; each set warning
            // flag adds one entry.
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.PostInserterError);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.InputTray);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.LowPaper);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.LowToner);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.Hardware);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.MediaProblem);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.OutputTray);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.Connection);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.Identification);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.Pad);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.Supplies);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.Unknown);
            AddIfPresent(culture, retVals, printerWarnings, LantavoPrinterWarnings.Other);

            // General Activity
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Unknown);
            // Every activity flag that is set adds its own entry, so combined activities such as
            // WarmUp and Printing both appear.
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.WarmUp);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Fixing);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Supplying);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Service);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Rebooting);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.ManualRequested);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.AssetManagement);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.SelfTest);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Test);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Paused);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Busy);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Ejecting);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Calibrating);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Transfering);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Marking);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Preparing);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.WaitingForResume);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Scanning);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.WaitingForUserInput);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.BootingUp);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.OnPowerSaving);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.ShuttingDown);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Printing);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Stopping);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.JobSwitched);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Offline);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.PowerUp);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Defunct);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Processing);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Initializing);
            AddIfPresent(culture, retVals, printerActivities, LantavoPrinterActivities.Cleaning);


            // Postinserter actvities
            AddIfPresent(culture, retVals, folderActivities, LantavoFinishingDeviceActivity.Cutting);
            // Finishing-device activities come last and are read from folderActivities only;
            // stacker activity is not part of this text.
            AddIfPresent(culture, retVals, folderActivities, LantavoFinishingDeviceActivity.Jammed);
            AddIfPresent(culture, retVals, folderActivities, LantavoFinishingDeviceActivity.Printing);
            AddIfPresent(culture, retVals, folderActivities, LantavoFinishingDeviceActivity.Offline);
            AddIfPresent(culture, retVals, folderActivities, LantavoFinishingDeviceActivity.Unknown);

            // Entries are joined with a comma followed by either a newline or a space. For
            // example, two entries A and B give "A, B" when breakLines is false, and "A," plus a
            // line break plus "B" when it is true.
            if (retVals.Any())
            {
                return string.Join("," + (breakLines ? Environment.NewLine : " "), retVals);
            }
            // With no errors, warnings, code messages or activities collected, the result is the
            // localized ready text instead of an empty string.
            return culture.GetLocalizedStringForKey("_EditorString_Ready");
        }

        /// <summary>
        /// Uses the tested flag itself as the localization key, which is the common case in the
        /// lists above.
        /// </summary>
        private static void AddIfPresent(CultureInfo culture, ICollection<string> retVals, Enum flagsEnum, Enum flagEnum)
        {
            AddIfPresent(culture, retVals, flagsEnum, flagEnum, flagEnum);
        }

        /// <summary>
        /// Enum.HasFlag requires both values to be of the same enum type and throws
        /// ArgumentException otherwise. A flag whose value is zero matches every input.
        /// </summary>
        private static void AddIfPresent(CultureInfo culture, ICollection<string> retVals, Enum flagsEnum, Enum flagEnum, Enum localizationEnum)
        {
            if (flagsEnum.HasFlag(flagEnum))
            {
                // The text is always fetched with Content purpose and General context, the same
                // settings the colorant names use.
                retVals.Add(culture.GetLocalizedStringForEnum(localizationEnum, LantavoLocalizationPurpose.Content, LantavoLocalizationContext.General));
            }
        }

        /// <summary>
        /// Gets the state of the toner.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="cartridgeErrors">The cartridge errors.</param>
        /// <param name="level">The level (between 0 and 1, negative for unknown).</param>
        /// <param name="localizationKey">The localization key.</param>
        /// <param name="breakLines">if set to <c>true</c> break lines between status improvements.</param>
        /// <returns></returns>
        public static string GetTonerStateString(
            CultureInfo culture,
            LantavoCartridgeErrors cartridgeErrors,
            double level,
            string localizationKey,
            bool breakLines)
        {
            // As in GetPrinterStateString, a missing culture yields null.
            if (culture == null)
            {
                return null;
            }

            var retVals = new List<string>();

            // Cartridge errors are listed in a fixed order; any number of them can be combined.
            AddIfPresent(culture, retVals, cartridgeErrors, LantavoCartridgeErrors.Memory);
            AddIfPresent(culture, retVals, cartridgeErrors, LantavoCartridgeErrors.Missing);
            AddIfPresent(culture, retVals, cartridgeErrors, LantavoCartridgeErrors.LowToner);
            AddIfPresent(culture, retVals, cartridgeErrors, LantavoCartridgeErrors.NoToner);
            AddIfPresent(culture, retVals, cartridgeErrors, LantavoCartridgeErrors.Communication);
            
            // Any cartridge error replaces the level text entirely, so a low-toner cartridge shows
            // the error rather than its percentage.
            if (retVals.Any())
            {
                return string.Join("," + (breakLines ? Environment.NewLine : " "), retVals);
            }

            // The level is treated as a fraction between 0 and 1; values outside that range, such
            // as a negative level for unknown, produce the localization key's text instead.
            return GetLocalizedFraction(level, 0, 1, localizationKey);
        }

        private static string GetLocalizedFraction(double fraction, double minimum, double maximum, string localizationKey)
        {
            string retVal;
            // A NaN level fails both comparisons and therefore goes to the percentage branch. The
            // out-of-range text is looked up through LantavoLocalization.CurrentCulture rather
            // than the culture handed to GetTonerStateString. A null key gives null.
            if (fraction < minimum || fraction > maximum)
            {
                retVal = localizationKey == null ? null : LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(localizationKey);
            }
            else
            {
                // The custom format "0%" multiplies by 100 and rounds to a whole number, so 0.456
                // becomes "46%" and 1 becomes "100%". The section after the semicolon, a single
                // space, is used for negative values.
                retVal = LantavoLocalization.Format("{0:0%; }", fraction);
            }
            return retVal;
        }

        /// <summary>
        /// Tests an <see cref="ILantavoListEntry"/>'s authentication.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="authentication">The authentication.</param>
        /// <returns></returns>
        public static bool AllowedByAuthentication(this ILantavoListEntry item, LantavoAuthenticationContainer authentication)
        {
            // A null entry is rejected, while a null authentication, or one without a user, is
            // compared against the sid "-1".
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            var currentUserSid = "-1";
            if (authentication != null && authentication.User != null)
            {
                currentUserSid = authentication.User.Sid;
            }

            // Public entries are always allowed. Private entries are allowed only when their
            // UserSid equals the current sid exactly, which is a case-sensitive ordinal string
            // comparison.
            return !item.IsPrivate || item.UserSid == currentUserSid;
        }

        /// <summary>
        /// Filters an <see cref="IEnumerable{T}"/> of <see cref="ILantavoListEntry"/>'s by authentication.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="authentication">The authentication.</param>
        /// <returns></returns>
        public static IEnumerable<ILantavoListEntry> AllowedByAuthentication(this IEnumerable<ILantavoListEntry> items, LantavoAuthenticationContainer authentication)
        {
            // The null check runs at call time, but Where is deferred, so entries are tested only
            // when the result is enumerated. Every element must be non-null because each one is
            // dereferenced.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // The sid is read once here and captured by the lambda, so later changes to the
            // authentication container do not change an already returned sequence.
            var currentUserSid = "-1";
            if (authentication?.User != null)
            {
                currentUserSid = authentication.User.Sid;
            }

            // Uses the same rule as the single-entry overload; order is kept and disallowed
            // entries are skipped.
            return items.Where(x => !x.IsPrivate || x.UserSid == currentUserSid);
        }
    }
}
