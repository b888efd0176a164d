using System;
using System.Globalization;
using System.Windows.Controls;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common;
using System.ComponentModel.DataAnnotations;

namespace De.Lantavo.Client.Common.Validation
{
    /// <summary>
    /// Validates whether the current value exceeds the minimum or maximum value.
    /// </summary>
    /// <remarks>
    /// The validation assumes that the current value is one of the following .NET types:
    /// <list type="bullet">
    /// <item> 
    /// <see cref="Double"/>
    /// </item>
    /// <item> 
    /// <see cref="TimeSpan"/>
    /// </item>
    /// </list>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public abstract class LantavoLimitAttribute : LantavoLocalizedValidationAttribute
    {
        /// <summary>
        /// The constructor picks exactly one of these four keys, based on IsMaximum and Inclusive.
        /// </summary>
        private const String _errorMessageMinInclusiveResourceKey = "ValidationError_MinInclusive_Message";
        private const String _errorMessageMinExclusiveResourceKey = "ValidationError_MinExclusive_Message";

        private const String _errorMessageMaxInclusiveResourceKey = "ValidationError_MaxInclusive_Message";
        private const String _errorMessageMaxExclusiveResourceKey = "ValidationError_MaxExclusive_Message";

        /// <summary>
        /// The kind of a value depending on its underlying unit.
        /// </summary>
        public enum ValueKind
        {
            /// <summary>
            /// The value is a dimensionless count.
            /// </summary>
            Count,
            /// <summary>
            /// The value is a length.
            /// </summary>
            Length,
            /// <summary>
            /// The value is a percentage between 0 and 1 such as 25 % which is expressed as the value 0.25.
            /// </summary>
            Percentage,
            /// <summary>
            /// The value is a length of time in whole minutes and fractions.
            /// </summary>
            Minutes
        }

        /// <summary>
        /// Gets the numeric value of the limit.
        /// </summary>
        /// <remarks>
        /// Note that interpretation of the value depends on the kind of value as given by <see cref="LimitKind"/>. 
        /// The kind can be <see cref="ValueKind.Length"/>,  
        /// where the value expresses length in millimeters, 
        /// or <see cref="ValueKind.Percentage"/>, 
        /// where the value expresses a proper fraction without units.
        /// </remarks>
        public Double Limit { get; }

        /// <summary>
        /// Gets a value indicating whether the constrained value may be inside the charasteristic limit.
        /// </summary>
        public Boolean Inclusive { get; }

        /// <summary>
        /// Gets a value indicating whether the underlying limit value is an upper limit ("maximum"), 
        /// or a lower limit ("minimum").
        /// </summary>
        public Boolean IsMaximum { get; }

        /// <summary>
        /// Gets the kind of values constrained by this instance.
        /// </summary>
        public ValueKind LimitKind { get; }

        private readonly Func<Double, Boolean> _comparer;
        
        protected LantavoLimitAttribute(Double limit, Boolean inclusive, Boolean isMaximum, ValueKind limitKind)
        {
            Limit = limit;
            Inclusive = inclusive;
            IsMaximum = isMaximum;
            LimitKind = limitKind;

            // The comparer returns true for a valid value. Example: an exclusive maximum of 10
            // rejects 10 and accepts 9.99.
            if (IsMaximum)
            {
                if (Inclusive)
                {
                    _comparer = v => v <= Limit;
                    ErrorMessageResourceKey = _errorMessageMaxInclusiveResourceKey;
                }
                else
                {
                    _comparer = v => v < Limit;
                    ErrorMessageResourceKey = _errorMessageMaxExclusiveResourceKey;
                }
            }
            else
            {
                if (Inclusive)
                {
                    _comparer = v => Limit <= v;
                    ErrorMessageResourceKey = _errorMessageMinInclusiveResourceKey;
                }
                else
                {
                    _comparer = v => Limit < v;
                    ErrorMessageResourceKey = _errorMessageMinExclusiveResourceKey;
                }
            }

            // Only Limit and LimitKind go into this maker. The text is built later for each
            // culture and unit system.
            ErrorMessageArgumentMakers = new[] { LimitStringMaker(Limit, LimitKind) };
        }

        /// <summary>
        /// Checks if the given value is valid considering the constraints specified in this instance.
        /// </summary>
        /// <remarks>
        /// If the value does not have one of the following .NET types, the function cannot determine validity and returns <see langword="null"/>.
        /// <list type="bullet">
        /// <item> 
        /// <see cref="Double"/>: The double is assumed to represent a dimensionless value.
        /// </item>
        /// <item> 
        /// <see cref="TimeSpan"/>: The time span is compared by its total minutes.
        /// </item>
        /// </list>
        /// </remarks>
        protected override Boolean? CheckValidity(Object value, ValidationContext validationContext)
        {
            // Stays null for any type other than double and TimeSpan, including boxed int, float
            // and decimal, meaning validity cannot be determined.
            Boolean? result = default;

            if (value is double dimensionlessValue)
            {
                // NaN fails every comparison, so it is invalid against every limit.
                result = _comparer(dimensionlessValue);
            }
            else if (value is TimeSpan timeSpanValue)
            {
                // TimeSpan values are compared as minutes. Example: 1 h 30 min meets an inclusive
                // maximum of 90.
                result = _comparer(timeSpanValue.TotalMinutes);
            }
            return result;
        }

        private static Func<CultureInfo, LantavoUnitsInfo, String> LimitStringMaker(
                Double limit,
                ValueKind limitKind)
        {
            Func<CultureInfo, LantavoUnitsInfo, String> result;

            switch (limitKind)
            {
                case ValueKind.Percentage:
                    // Example: 0.25 is shown as "25 %".
                    result = (c, u) => (limit * 100).ToString("G", c) + " %";
                    break;
                case ValueKind.Length:
                    // Zero is shown without units, since it reads the same in millimeters and
                    // inches.
                    if (limit == 0)
                    {
                        result = (c, u) => "0";
                    }
                    else
                    {
                        result = (c, u) =>
                        {
                            var format = "{0} ({1})";
                            var metricString = limit.ToString("G", c) + " mm";
                            // There are 25.4 mm to the inch. Example: 50.8 is shown as "2″".
                            var imperialString = (limit / 25.4).ToString("G", c) + "″";

                            // The user's own unit system comes first, and the other follows in
                            // parentheses, for example "2″ (50.8 mm)".
                            if (u.IsImperial)
                            {
                                // Both parts are already formatted for the culture. Only their
                                // arrangement uses the invariant format.
                                return LantavoNewToolsPortable.InvariantFormat(format, imperialString, metricString);
                            }
                            else
                            {
                                return LantavoNewToolsPortable.InvariantFormat(format, metricString, imperialString);
                            }
                        };
                    }
                    break;
                case ValueKind.Minutes:
                    // Rounded once, when the attribute is constructed. Math.Round rounds half to
                    // even, so 2.5 becomes 2 and 3.5 becomes 4. A limit outside the Int32 range
                    // makes Convert.ToInt32 throw OverflowException.
                    var fullMinutes = Convert.ToInt32(Math.Round(limit));
                    result = (c, u) =>
                    {
                        // The backslash escapes the culture's time separator as a literal in the
                        // TimeSpan custom format. Only hours and minutes appear. Example: 90
                        // minutes shows as "1:30" where the separator is a colon.
                        return TimeSpan.FromMinutes(fullMinutes).ToString(@"h\" + c.DateTimeFormat.TimeSeparator + @"mm", c);
                    };
                    break;
                default:
                    // Count and any other kind show the bare number with no unit.
                    result = (c, u) => limit.ToString("G", c);
                    break;
            }

            return result;
        }
    }
}
