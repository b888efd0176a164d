using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// The class <c>LantavoImportExportTools</c> provides methods for import and
    /// expert as well as for auxiliary import and export.
    /// </summary>
    public static class LantavoImportExportTools
    {
        #region Constants

        /// <summary>
        /// The to be used to annotate a list separator.
        /// Besides 'comma' only.
        /// </summary>
        private const char FIRST_SEPARATOR = ',';

        /// <summary>
        /// The other (maybe useful) to be used to annotate a list separator.
        /// Besides 'comma' only.
        /// </summary>
        private const char SECOND_SEPARATOR = ';';

        /// <summary>
        /// To be used for 'placeholder' or replacement escaping.
        /// </summary>
        private const string ESCAPE = "\"";

        #endregion


        #region Generalised import and export

        /// <summary>
        /// Tries to import objects from a text file in comma separated values (CSV) format.
        /// </summary>
        /// <typeparam name="TItem">
        /// The type of the objects to be imported. This should be a reference type.
        /// Must not be null.
        /// </typeparam>
        /// <param name="path">The CSV file path.</param>
        /// <param name="cancelOperationCallback">An optional call back that can tell to cancel the import.</param>
        /// <param name="convertFromLine">
        /// The to be used conversion from text line to an object. Must not be null.
        /// The first input is the line, the second one the primary list separator, the third one another (maybe useful) list separator.
        /// The first output is the converted object, the second one means: There was a conversion warning occured.
        /// </param>
        /// <returns>
        /// Returns a tuple of success, list of imported items, cancel and warning status.
        /// </returns>
        /// <exception cref="ArgumentNullException">convertFromLine is null.</exception>
        public static (bool success, IReadOnlyList<TItem> list, bool canceled, bool warning) TryImportFromCsv<TItem>(
            string path, 
            Func<bool> cancelOperationCallback, 
            Func<string, char, char, (TItem item, bool warning)> convertFromLine
            )
        {
            #region Argument checking

            if (convertFromLine == null)
                throw new ArgumentNullException(nameof(convertFromLine));

            #endregion

            bool canceled = false;
            bool error = false;
            List<TItem> list = new List<TItem>();
            bool warning = false;

            LantavoTracer.TraceInfo("Try import from file '{0}'.", path);

            try
            {
                using (StreamReader streamReader = File.OpenText(path))
                {
                    char primarySeparator = FIRST_SEPARATOR;
                    char otherSeparator = GetOtherSeparator(primarySeparator);

                    bool isFirstLine = true;
                    while (!streamReader.EndOfStream)
                    {
                        string line = streamReader.ReadLine();
                        if (isFirstLine && line.Length > 4 && line.StartsWith("sep=", StringComparison.Ordinal))
                        {
                            // Set to global setting (Excel) instead of the culture dependent separator.
                            // This is due to the CSV format, we manipulate by export.
                            primarySeparator = line[4];
                            otherSeparator = GetOtherSeparator(primarySeparator);
                        }
                        else
                        {
                            // This call depends on the knowledge of the primary list separator.
                            var conversion = convertFromLine(line, primarySeparator, otherSeparator);

                            if (isFirstLine)
                            {
                                // If something goes wrong with the CSV file. Maybe the user has manipulated the value on its own.
                                // We try to use the other list separator for the CSV file import.
                                if (conversion.item == null)
                                {
                                    primarySeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
                                    otherSeparator = GetOtherSeparator(primarySeparator);
                                    conversion = convertFromLine(line, primarySeparator, otherSeparator);
                                }
                            }

                            if (conversion.item != null)
                            {
                                // Always add the conversion item regardless of success or any warning.
                                // Therefore, a further checking is needed.
                                list.Add(conversion.item);
                                warning = warning | conversion.warning;
                            }
                        }

                        // Check if a call back is available to indicate some interrupt.
                        // This is important when importing large CSV files.
                        if (cancelOperationCallback != null && cancelOperationCallback())
                        {
                            canceled = true;
                            break;
                        }
                        
                        // Further iterations must not be regarded as first line.
                        isFirstLine = false;
                    }
                }
            }
            catch (Exception e)
            {
                error = true;
                LantavoTracer.TraceError("Could not import from file '{0}'. Error message: {1}.", 
                    path, LantavoNewToolsPortable.MessageAndType(e)
                    );
            }

            bool success = !error && !canceled;
            if (!success)
                list = null;

            LantavoTracer.TraceInfo("Try import from file '{0}' returns {1}. canceled = {2}. ({3} items)",
                path, success, canceled, list != null ? list.Count : 0
                );

            return (success, list, canceled, warning);
        }

        /// <summary>
        /// Tries to export objects to a text file in comma separated values (CSV) format.
        /// </summary>
        /// <typeparam name="TItem">
        /// The type of the objects to be exported. This should be a reference type.
        /// Must not be null.
        /// </typeparam>
        /// <param name="path">The CSV file path.</param>
        /// <param name="items">The items to be exported.</param>
        /// <param name="cancelOperationCallback">An optional call back that can tell to cancel the export.</param>
        /// <param name="convertToLine">
        /// The to be used conversion from an object to a text line. Must not be null.
        /// The first input is the object, the second one the primary list separator, the third one another (maybe useful) list separator.
        /// </param>
        /// <returns>Returns a tuple of success and canceled status.</returns>
        /// <exception cref="ArgumentNullException">convertToLine is null.</exception>
        public static (bool success, bool canceled) TryExportToCsv<TItem>(
            string path, 
            IEnumerable<TItem> items, 
            Func<bool> cancelOperationCallback, 
            Func<TItem, char, char, string> convertToLine
            )
        {
            #region Argument checking

            if (convertToLine == null)
                throw new ArgumentNullException(nameof(convertToLine));

            #endregion

            bool canceled = false;
            bool error = false;

            List<TItem> allItems = items != null ? items.ToList() : new List<TItem>();

            LantavoTracer.TraceInfo("Try export to file '{0}'. ({1} items)", path, allItems.Count);

            try
            {
                using (StreamWriter streamWriter = File.CreateText(path))
                {
                    // This is due to the different list separator that uses Excel as a default.
                    streamWriter.WriteLine("sep=" + FIRST_SEPARATOR);

                    foreach (TItem item in allItems)
                    {
                        string line = convertToLine(item, FIRST_SEPARATOR, SECOND_SEPARATOR);
                        if (line != null)
                            streamWriter.WriteLine(line);

                        // Check if a call back is available to indicate some interrupt.
                        // This is important when exporting large CSV files.
                        if (cancelOperationCallback != null && cancelOperationCallback())
                        {
                            canceled = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = true;
                LantavoTracer.TraceError("Could not export to file '{0}'. Error message: {1}.", 
                    path, LantavoNewToolsPortable.MessageAndType(e)
                    );
            }

            bool success = !error && !canceled;
            if (!success)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceError("Could not delete export file '{0}'. Error message: {1}.", 
                        path, LantavoNewToolsPortable.MessageAndType(e)
                        );
                }
            }

            LantavoTracer.TraceInfo("Try export to file '{0}' returns {1}. canceled = {2}.", 
                path, success, canceled
                );
            
            return (success, canceled);
        }

        #endregion


        #region Specialised import and export

        /// <summary>
        /// Convert <see cref="LantavoPasswordAccountingBase"/> to line.
        /// </summary>
        /// <param name="item">Account (user) to convert. Must not be null,</param>
        /// <param name="firstSeparator">The primary list separator to be used.</param>
        /// <param name="secondSeparator">The other (maybe useful) list separator to be used.</param>
        /// <returns>
        /// Returns the line string including the separators, or returns null in case of error.
        /// </returns>
        public static string ConvertAccountingItemToLine(LantavoPasswordAccountingBase item, char firstSeparator, char secondSeparator)
        {
            string line = null;

            if (item != null)
            {
                try
                {
                    // (the order is also used in CONVERT FROM METHOD)
                    var parts = new List<string>
                    {
                        EscapeField(item.DisplayName, firstSeparator, secondSeparator, ESCAPE),

                        item.ServerAuthenticationSecret.ByteArrayToHex(),
                        item.ServerAuthenticationSalt.ByteArrayToHex(),
                        EscapeField(item.Password, firstSeparator, secondSeparator, ESCAPE),
                        item.IsActive.ToString(CultureInfo.InvariantCulture),

                        item.ClientAuthenticationSecret.ByteArrayToHex(),
                        item.ClientAuthenticationSalt.ByteArrayToHex()
                    };

                    line = string.Join(firstSeparator.ToString(CultureInfo.InvariantCulture), parts);
                }
                catch (ArgumentNullException e)
                {
                    LantavoTracer.TraceError("Could not export to item '{0}'. Error message: {1}.", 
                        item.DisplayName, LantavoNewToolsPortable.MessageAndType(e)
                        );
                }
            }
            
            return line;
        }

        /// <summary>
        /// Convert line to <see cref="LantavoAccountingItem"/>.
        /// </summary>
        /// <param name="line">Line to convert.</param>
        /// <param name="firstSeparator">The primary list separator to be used.</param>
        /// <param name="secondSeparator">The other (maybe useful) list separator to be used.</param>
        /// <returns>
        /// Returns converted <see cref="LantavoAccountingItem"/> object, or returns null in case of error.
        /// A second optional output status indicates a warning that might have occured during conversion.
        /// </returns>
        public static (LantavoAccountingItem item, bool warning) ConvertAccountingItemFromLine(string line, char firstSeparator, char secondSeparator)
        {
            LantavoAccountingItem item = null;
            bool succeeded = false;

            #region Argument checking

            if (line == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because it is null. Separator: '{0}'.",
                    firstSeparator
                    );

                return (null, false);
            }

            #endregion

            string[] data = InterpretLine(line, firstSeparator);
            if (data != null)
            {
                if (data.Length == 4 || data.Length == 5 || data.Length == 7)
                {
                    string s = data.ElementAtOrDefault(0);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        try
                        {
                            item = new LantavoAccountingItem
                            {
                                DisplayName = s.Trim()
                            };

                            // (the following indices must be compatible with CONVERT TO METHOD)
                            s = data.ElementAtOrDefault(1);
                            if (!string.IsNullOrWhiteSpace(s))
                            {
                                item.ServerAuthenticationSecret = s.Trim().HexToByteArray();
                            }

                            s = data.ElementAtOrDefault(2);
                            if (!string.IsNullOrWhiteSpace(s))
                            {
                                item.ServerAuthenticationSalt = s.Trim().HexToByteArray();
                            }

                            item.Password = data.ElementAtOrDefault(3);
                            if (string.IsNullOrWhiteSpace(item.Password))
                            {
                                item.Password = string.Empty;
                            }

                            s = data.ElementAtOrDefault(4);
                            item.IsActive = string.IsNullOrWhiteSpace(s) || !bool.TryParse(s, out var isActive) || isActive;

                            s = data.ElementAtOrDefault(5);
                            if (!string.IsNullOrWhiteSpace(s))
                            {
                                item.ClientAuthenticationSecret = s.Trim().HexToByteArray();
                            }

                            s = data.ElementAtOrDefault(6);
                            if (!string.IsNullOrWhiteSpace(s))
                            {
                                item.ClientAuthenticationSalt = s.Trim().HexToByteArray();
                            }

                            succeeded = true;
                        }
                        catch (FormatException e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                        catch (ArgumentOutOfRangeException e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                        catch (Exception e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Line couldn't be decoded, because there is no display name. Separator: '{0}'. Line: {1}", 
                            firstSeparator, line.FlatLine()
                            );
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Line couldn't be decoded, because an unexpected count of columns ({2}) was detected. Separator: '{0}'. Line: {1}", 
                        firstSeparator, line.FlatLine(), data.Length
                        );
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded: '{0}'.", 
                    line.FlatLine()
                    );
            }

            if (!succeeded)
            {
                item = null;
            }
            
            return (item, false);
        }

        /// <summary>
        /// Convert <see cref="LantavoRole"/> to line.
        /// </summary>
        /// <param name="role">Role to convert. Must not be null,</param>
        /// <param name="firstSeparator">The primary list separator to be used.</param>
        /// <param name="secondSeparator">The other (maybe useful) list separator to be used.</param>
        /// <returns>
        /// Returns the line string including the separators, or returns null in case of error.
        /// </returns>
        public static string ConvertRoleToLine(LantavoRole role, char firstSeparator, char secondSeparator)
        {
            string line = null;

            if (role != null)
            {
                try
                {
                    // (the order is also used in CONVERT FROM METHOD)
                    var parts = new List<string>
                    {
                        EscapeField(role.DisplayName, firstSeparator, secondSeparator, ESCAPE),
                        role.IsActive.ToString(CultureInfo.InvariantCulture)
                    };

                    // Features are concatenated on a single column.
                    string allFeatures = string.Join(
                        secondSeparator.ToString(CultureInfo.InvariantCulture), 
                        role.Features.Select(x => x.DisplayName)
                        );
                    parts.Add(allFeatures);

                    line = string.Join(firstSeparator.ToString(CultureInfo.InvariantCulture), parts);
                }
                catch (ArgumentNullException e)
                {
                    LantavoTracer.TraceError("Could not export to role '{0}'. Error message: {1}.", 
                        role.DisplayName, LantavoNewToolsPortable.MessageAndType(e)
                        );
                }
            }
            
            return line;
        }

        /// <summary>
        /// Convert line to <see cref="LantavoRole"/>.
        /// </summary>
        /// <param name="line">Line to convert.</param>
        /// <param name="firstSeparator">The primary list separator to be used.</param>
        /// <param name="secondSeparator">The other (maybe useful) list separator to be used.</param>
        /// <param name="findFeatureByName">Finds a feature by name.</param>
        /// <returns>
        /// Returns converted <see cref="LantavoRole"/> object, or returns null in case of error.
        /// A second optional output status indicates a warning that might have occured during conversion.
        /// </returns>
        public static (LantavoRole role, bool warning) ConvertRoleFromLine(string line, char firstSeparator, char secondSeparator, Func<string, LantavoFeature> findFeatureByName)
        {
            LantavoRole role = null;
            bool succeeded = false;

            #region Argument checking

            if (findFeatureByName == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because the feature finder is null. Separator: '{0}'.",
                    firstSeparator
                    );

                return (null, false);
            }

            #endregion

            #region Argument checking

            if (line == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because it is null. Separator: '{0}'.",
                    firstSeparator
                    );

                return (null, false);
            }

            #endregion

            string[] data = InterpretLine(line, firstSeparator);
            if (data != null)
            {
                if (data.Length == 3)
                {
                    string s = data.ElementAtOrDefault(0);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        try
                        {
                            role = new LantavoRole
                            {
                                DisplayName = s.Trim()
                            };

                            // (the following indices must be compatible with CONVERT TO METHOD)
                            s = data.ElementAtOrDefault(1);
                            role.IsActive = string.IsNullOrWhiteSpace(s) || !bool.TryParse(s, out var isActive) || isActive;

                            // Features are concatenated on a single column.
                            s = data.ElementAtOrDefault(2);
                            if (!string.IsNullOrWhiteSpace(s))
                            {
                                var features = s.Split(secondSeparator).ToList();
                                foreach (var featureName in features)
                                {
                                    var feature = findFeatureByName(featureName);
                                    if (feature != null)
                                        role.Features.Add(feature);
                                    else
                                        LantavoTracer.TraceWarning("Feature '{0}' not found.", featureName);
                                }
                            }

                            succeeded = true;
                        }
                        catch (FormatException e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                        catch (ArgumentOutOfRangeException e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                        catch (Exception e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Line couldn't be decoded, because there is no display name. Separator: '{0}'. Line: {1}", 
                            firstSeparator, line.FlatLine()
                            );
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Line couldn't be decoded, because an unexpected count of columns ({2}) was detected. Separator: '{0}'. Line: {1}", 
                        firstSeparator, line.FlatLine(), data.Length
                        );
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded: '{0}'.", 
                    line.FlatLine()
                    );
            }

            if (!succeeded)
            {
                role = null;
            }
            
            return (role, false);
        }

        /// <summary>
        /// Convert <see cref="LantavoUser"/> to line.
        /// </summary>
        /// <param name="user">User to convert. Must not be null,</param>
        /// <param name="firstSeparator">The primary list separator to be used.</param>
        /// <param name="secondSeparator">The other (maybe useful) list separator to be used.</param>
        /// <returns>
        /// Returns the line string including the separators, or returns null in case of error.
        /// </returns>
        public static string ConvertUserToLine(LantavoUser user, char firstSeparator, char secondSeparator)
        {
            string line = null;

            if (user != null)
            {
                try
                {
                    // (the order is also used in CONVERT FROM METHOD)
                    var parts = new List<string>
                    {
                        EscapeField(user.DisplayName, firstSeparator, secondSeparator, ESCAPE),

                        user.ServerAuthenticationSecret.ByteArrayToHex(),
                        user.ServerAuthenticationSalt.ByteArrayToHex(),
                        EscapeField(user.Password, firstSeparator, secondSeparator, ESCAPE),
                        EscapeField(user.Email, firstSeparator, secondSeparator, ESCAPE),

                        EscapeField(user.FirstName, firstSeparator, secondSeparator, ESCAPE),
                        EscapeField(user.LastName, firstSeparator, secondSeparator, ESCAPE),
                        user.Language,
                        EscapeField(user.CardNumber, firstSeparator, secondSeparator, ESCAPE),

                        user.AllowAuthenticateByCard.ToString(CultureInfo.InvariantCulture),

                        user.ClientAuthenticationSecret.ByteArrayToHex(),
                        user.ClientAuthenticationSalt.ByteArrayToHex(),

                        user.IsActive.ToString(CultureInfo.InvariantCulture)
                    };

                    // Roles are concatenated on a single column; each name and the column are
                    // escaped, so separators within role names survive the import.
                    string allRoles = string.Join(
                        secondSeparator.ToString(CultureInfo.InvariantCulture), 
                        user.Roles.Select(x => EscapeField(x.DisplayName, firstSeparator, secondSeparator, ESCAPE))
                        );
                    parts.Add(EscapeField(allRoles, firstSeparator, secondSeparator, ESCAPE));

                    line = string.Join(firstSeparator.ToString(CultureInfo.InvariantCulture), parts);
                }
                catch (ArgumentNullException e)
                {
                    LantavoTracer.TraceError("Could not export to user '{0}'. Error message: {1}.",
                        user.DisplayName, LantavoNewToolsPortable.MessageAndType(e)
                        );
                }
            }

            return line;
        }

        /// <summary>
        /// Convert line to <see cref="LantavoUser"/>.
        /// </summary>
        /// <param name="line">Line to convert.</param>
        /// <param name="firstSeparator">The primary list separator to be used.</param>
        /// <param name="secondSeparator">The other (maybe useful) list separator to be used.</param>
        /// <param name="findRoleByName">Finds a role by name.</param>
        /// <returns>
        /// Returns converted <see cref="LantavoUser"/> object, or returns null in case of error.
        /// A second optional output status indicates a warning that might have occured during conversion.
        /// </returns>
        public static (LantavoUser user, bool warning) ConvertUserFromLine(string line, char firstSeparator, char secondSeparator, Func<string, LantavoRole> findRoleByName)
        {
            LantavoUser user = null;
            bool succeeded = false;
            bool hasWarning = false;

            #region Argument checking

            if (findRoleByName == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because the role finder is null. Separator: '{0}'.",
                    firstSeparator
                    );

                return (null, false);
            }

            #endregion

            #region Argument checking

            if (line == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because it is null. Separator: '{0}'.",
                    firstSeparator
                    );

                return (null, false);
            }

            #endregion

            string[] data = InterpretLine(line, firstSeparator);
            if (data != null)
            {
                if (data.Length == 10 || data.Length == 14)
                {
                    ConvertUserFromLineReadFields(line, firstSeparator, secondSeparator, findRoleByName, ref user, ref succeeded, ref hasWarning, data);
                }
                else
                {
                    LantavoTracer.TraceWarning("Line couldn't be decoded, because an unexpected count of columns ({2}) was detected. Separator: '{0}'. Line: {1}", 
                        firstSeparator, line.FlatLine(), data.Length
                        );
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded: '{0}'.", 
                    line.FlatLine()
                    );
            }

            if (!succeeded)
            {
                user = null;
            }
            
            return (user, hasWarning);
        }

        private static void ConvertUserFromLineReadFields(
            string line, 
            char firstSeparator, 
            char secondSeparator, 
            Func<string, LantavoRole> findRoleByName, 
            ref LantavoUser user, 
            ref bool succeeded, 
            ref bool hasWarning, 
            string[] data
            )
        {
            string s = data.ElementAtOrDefault(0);
            if (!string.IsNullOrWhiteSpace(s))
            {
                try
                {
                    user = new LantavoUser
                    {
                        DisplayName = s.Trim()
                    };

                    // (the following indices must be compatible with CONVERT TO METHOD)
                    s = data.ElementAtOrDefault(1);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.ServerAuthenticationSecret = s.Trim().HexToByteArray();
                    }

                    s = data.ElementAtOrDefault(2);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.ServerAuthenticationSalt = s.Trim().HexToByteArray();
                    }

                    user.Password = data.ElementAtOrDefault(3);
                    if (string.IsNullOrWhiteSpace(user.Password))
                    {
                        user.Password = string.Empty;
                    }

                    s = data.ElementAtOrDefault(4);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.Email = s.Trim();
                    }

                    s = data.ElementAtOrDefault(5);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.FirstName = s.Trim();
                    }

                    s = data.ElementAtOrDefault(6);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.LastName = s.Trim();
                    }

                    s = data.ElementAtOrDefault(7);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.Language = s.Trim();
                    }

                    s = data.ElementAtOrDefault(8);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.CardNumber = s.Trim();
                    }

                    s = data.ElementAtOrDefault(9);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.AllowAuthenticateByCard = Convert.ToBoolean(s.Trim(), CultureInfo.InvariantCulture);
                    }

                    s = data.ElementAtOrDefault(10);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.ClientAuthenticationSecret = s.Trim().HexToByteArray();
                    }

                    s = data.ElementAtOrDefault(11);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        user.ClientAuthenticationSalt = s.Trim().HexToByteArray();
                    }

                    s = data.ElementAtOrDefault(12);
                    user.IsActive = string.IsNullOrWhiteSpace(s) || !bool.TryParse(s, out var isActive) || isActive;

                    // Roles are concatenated on a single column.
                    s = data.ElementAtOrDefault(13);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        var roles = InterpretLine(s, secondSeparator).ToList();
                        foreach (var roleName in roles)
                        {
                            var role = findRoleByName(roleName);
                            if (role != null)
                                user.Roles.Add(role);
                            else
                            {
                                hasWarning = true;
                                LantavoTracer.TraceWarning("Role '{0}' not found.", roleName);
                            }
                        }
                    }

                    if (!user.Roles.Any())
                    {
                        var role = findRoleByName("User");
                        if (role != null)
                            user.Roles.Add(role);
                        else
                            LantavoTracer.TraceThisCannotHappen("User role not found, i.e., no role found for name '{0}'.", "User");
                    }

                    succeeded = user.Roles.Any();
                }
                catch (FormatException e)
                {
                    LantavoTracer.TraceException(e);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    LantavoTracer.TraceException(e);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceException(e);
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because there is no display name. Separator: '{0}'. Line: {1}", 
                    firstSeparator, line.FlatLine()
                    );
            }
        }

        #endregion


        #region Auxiliary

        /// <summary>
        /// Combines the specified path and filename information.
        /// </summary>
        /// <param name="databaseDirectory">Directory of the database. Must not be null. Must not be empty.</param>
        /// <param name="fileBaseName">Base filename (including extension). Must not be null. Must not be empty.</param>
        /// <param name="fileNameSuffix">Optional suffix. Pass null if no suffix shall be used.</param>
        /// <returns>
        /// Returns the specified path and filename information.
        /// </returns>
        public static string Combine(string databaseDirectory, string fileBaseName, string fileNameSuffix)
        {
            string fileName = fileNameSuffix == null
                ? fileBaseName
                : Path.GetFileNameWithoutExtension(fileBaseName) + "_" + fileNameSuffix + Path.GetExtension(fileBaseName);

            return Path.Combine(databaseDirectory, fileName);
        }

        /// <summary>
        /// Method to put removed characters from a field back again.
        /// </summary>
        /// <param name="field">Field content.</param>
        /// <param name="firstSeparator">The primary list separator that might occur in the string.</param>
        /// <param name="secondSeparator">The other (maybe useful) list separator that might occur within the string.</param>
        /// <param name="escape">The escape character to be used to 'place' the string.</param>
        /// <returns>Returns extended from of the field content if needed, or returns the unmodified field.</returns>
        private static string EscapeField(string field, char firstSeparator, char secondSeparator, string escape)
        {
            if (field == null || (!field.Contains(firstSeparator) && !field.Contains(secondSeparator)))
                return field;

            return escape + field + escape;
        }

        /// <summary>
        /// Interprets a line regarding the escape mechanism.
        /// </summary>
        /// <param name="line">Text line to interpret.</param>
        /// <param name="fieldSeparator">The primary list separator to be used.</param>
        /// <returns>Returns an array of elements in the line, or null in case of error.</returns>
        private static string[] InterpretLine(string line, char fieldSeparator)
        {
            var data = new List<string>();

            string s = null;
            foreach (var element in line.Split(fieldSeparator))
            {
                if (element.StartsWith(ESCAPE, StringComparison.Ordinal) && !element.EndsWith(ESCAPE, StringComparison.Ordinal))
                {
                    s = element.Substring(1);
                }
                else if (!element.StartsWith(ESCAPE, StringComparison.Ordinal) && !element.EndsWith(ESCAPE, StringComparison.Ordinal))
                {
                    if (s == null)
                        data.Add(element);
                    else
                        s = s + fieldSeparator.ToString(CultureInfo.InvariantCulture) + element;
                }
                else if ((s != null || !element.StartsWith(ESCAPE, StringComparison.Ordinal)) && element.EndsWith(ESCAPE, StringComparison.Ordinal))
                {
                    data.Add(s + fieldSeparator.ToString(CultureInfo.InvariantCulture) + element.Substring(0, element.Length - 1));
                    s = null;
                }
                else if (element.Length > 1)
                {
                    data.Add(element.Substring(1, element.Length - 2));
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// This method is used to attempt a second iteration of import using an alternative character.
        /// </summary>
        /// <param name="separator">The retry character.</param>
        /// <returns>Returns the other character.</returns>
        private static char GetOtherSeparator(char separator)
        {
            return separator == FIRST_SEPARATOR ? SECOND_SEPARATOR : FIRST_SEPARATOR;
        }

        #endregion
    }
}
