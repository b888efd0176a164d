using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides percentage validation for parameters of type sbyte, byte, short, ushort, int, uint, long, ulong, float and double with <see cref="LantavoMaxPercentageInclusiveAttribute"/> .
	/// A percentage is normalized in a way so that 0 % means 0.0 and concerning the <see cref="LantavoMaxPercentageInclusiveAttribute"/> 100 % means 1.0.
	/// The upper bound of the percentage range specified as parameter of the constructor is inclusive.
	/// The error message must be localized with the key "ValidationError_MaxPercentageInclusive_Message" and must not contain additional arguments.
	/// In case of a validation error with a value of a type, which is not supported, a standard error message is used.
	/// In case of a validation error with a value of a supported type but with a null value no error occurs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class LantavoMaxPercentageInclusiveAttribute : LantavoLimitAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoMaxPercentageInclusiveAttribute"/> class.
		/// </summary>
		/// <param name="limit"> The upper bound of a value range, which is inclusive. </param>
		public LantavoMaxPercentageInclusiveAttribute(double limit)
			: base(limit, true, true, ValueKind.Percentage)
		{}
	}
}
