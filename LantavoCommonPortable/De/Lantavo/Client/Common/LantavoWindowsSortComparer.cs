using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Compares two strings, in the same way as the Windows Explorer would.
    /// </summary>
    public class LantavoWindowsSortComparer : IComparer, IComparer<ILantavoFileInfo>, IComparer<ILantavoFileInfoBasic>, IComparer<string>
    {
        /// <summary>
        /// Compares two ILantavoFileInfoBasic objects using <see cref="Compare(string, string)" />.
        /// </summary>
        /// <param name="x">The first ILantavoFileInfoBasic object to compare.</param>
        /// <param name="y">The second ILantavoFileInfoBasic object to compare.</param>
        /// <returns><see cref="Compare(string, string)" /> of x.FullPath and y.FullPath.</returns>
        public int Compare(ILantavoFileInfoBasic x, ILantavoFileInfoBasic y)
        {
            // Null sorts before any value and two nulls are equal. All overloads follow this rule.
            if (x == null)
            {
                if (y == null) { return 0; }
                else { return -1; }
            }
            else if (y == null) { return 1; }

            return Compare(x.FullPath, y.FullPath);
        }
        /// <summary>
        /// Compares two ILantavoFileInfo objects using <see cref="Compare(string, string)" />.
        /// </summary>
        /// <param name="x">The first ILantavoFileInfo object to compare.</param>
        /// <param name="y">The second ILantavoFileInfo object to compare.</param>
        /// <returns><see cref="Compare(string, string)" /> of x.FullPath and y.FullPath.</returns>
        public int Compare(ILantavoFileInfo x, ILantavoFileInfo y)
        {
            if (x == null)
            {
                if (y == null) { return 0; }
                else { return -1; }
            }
            else if (y == null) { return 1; }

            return Compare(x.FullPath, y.FullPath);
        }

        /// <summary>
        /// Compares two objects by their string representation.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>Returns 0 if the objects are equal.</returns>
        public int Compare(object x, object y)
        {
            if (x == null)
            {
                if (y == null) { return 0; }
                else { return -1; }
            }
            else if (y == null)
            { return 1; }

            // Objects are ordered by their ToString text, using the string rules below.
            return Compare(x.ToString(), y.ToString());
        }
        /// <summary>
        /// Compares two strings. Strings can be alphabetically sorted, and every number will
        /// be sorted by its size.
        /// </summary>
        /// <param name="x">The first string to compare.</param>
        /// <param name="y">The second string to compare.</param>
        /// <returns>
        /// All negative numbers if x should appear in front of y in the sorted order.
        /// 0 if x and y appear at the same place in the sorted order.
        /// All positive number if y should appear in front of x in the sorted order.
        /// </returns>
        public int Compare(string x, string y)
        {
            if (x == null)
            {
                if (y == null) { return 0; }
                else { return -1; }
            }
            else if (y == null) { return 1; }

            // Every digit run in both strings is padded with zeros to the longer input's length,
            // so numbers compare by value. For "file2" against "file10", maxLen is 6, which gives
            // "file000002" and "file000010".
            int maxLen = Math.Max(x.Length, y.Length);
            string xResultString = String.Empty;
            string yResultString = String.Empty;
            Boolean reverseTransformationNecessary = false;
            try
            {
                // This transforms the strings in a way that regular sort 
                // algorithms will sort the numeric values correctly 
                xResultString = Regex.Replace(x, @"(\d+)|(\D+)", (Match m) =>
                {
                    // Leading zeros vanish in the padding, so "a02" and "a2" compare as equal (0).
                    return char.IsDigit(m.Value[0]) ? m.Value.PadLeft(maxLen, '0') : m.Value;
                });
                yResultString = Regex.Replace(y, @"(\d+)|(\D+)", (Match m) =>
                {
                    return char.IsDigit(m.Value[0]) ? m.Value.PadLeft(maxLen, '0') : m.Value;
                });
            }
            catch (ArgumentException)
            {
                // If either transformation fails, both strings fall back to their raw text so they
                // are compared in the same form. "file10" then sorts before "file2".
                reverseTransformationNecessary = true;
            }
            catch (RegexMatchTimeoutException)
            {
                reverseTransformationNecessary = true;
            }
            if (reverseTransformationNecessary)
            {
                xResultString = x;
                yResultString = y;
                LantavoTracer.TraceInfo($"Can't use the windows sort algorithm do to an \"Regex\" exception. Using a regular alphabetically sort algorithm instead.");
            }

            // now both strings contain numbers padded with zeros, so we can do an regular alphabetical sort
            // but must do so case insensitive.
            CaseInsensitiveComparer compateObj = new CaseInsensitiveComparer();
            // CaseInsensitiveComparer uses the current culture, so "File2" and "file2" compare as
            // equal.
            return compateObj.Compare(xResultString, yResultString);
        }
    }
}
