using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Validation
{
    /// <summary>
    /// Provides minutes validation for parameters of type sbyte, byte, short, ushort, int, uint, long, ulong, float and double with <see cref="LantavoMinMinutesInclusiveAttribute"/>.
    /// The lower bound of the time range specified as parameter of the constructor is inclusive.
    /// The error message must be localized with the key "ValidationError_MinMinutesInclusive_Message" and must not contain additional arguments.
    /// In case of a validation error with a value of a type, which is not supported, a standard error message is used.
    /// In case of a validation error with a value of a supported type but with a null value no error occurs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public class LantavoMinMinutesInclusiveAttribute : LantavoLimitAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMinMinutesInclusiveAttribute"/> class.
        /// </summary>
        /// <param name="limit"> The lower bound of a value range, which is inclusive. </param>
        public LantavoMinMinutesInclusiveAttribute(double limit)
            : base(limit, true, false, ValueKind.Minutes)
        { }
    }

    /// <summary>
    /// Provides minutes validation for parameters of type sbyte, byte, short, ushort, int, uint, long, ulong, float and double with <see cref="LantavoMaxMinutesInclusiveAttribute"/>.
    /// The upper bound of the time range specified as parameter of the constructor is inclusive.
    /// The error message must be localized with the key "ValidationError_MaxMinutesInclusive_Message" and must not contain additional arguments.
    /// In case of a validation error with a value of a type, which is not supported, a standard error message is used.
    /// In case of a validation error with a value of a supported type but with a null value no error occurs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public class LantavoMaxMinutesInclusiveAttribute : LantavoLimitAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMaxMinutesInclusiveAttribute"/> class.
        /// </summary>
        /// <param name="limit"> The upperbound of a value range, which is inclusive. </param>
        public LantavoMaxMinutesInclusiveAttribute(double limit)
            : base(limit, true, true, ValueKind.Minutes)
        { }
    }
}
