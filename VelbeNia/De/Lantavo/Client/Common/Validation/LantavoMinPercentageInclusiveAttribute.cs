using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides percentage validation for parameters of type sbyte, byte, short, ushort, int, uint, long, ulong, float and double with <see cref="LantavoMinPercentageInclusiveAttribute"/> .
	/// A percentage is normalized in a way so that 0 % means 0.0 and concerning <see cref="LantavoMinPercentageInclusiveAttribute"/> 100 % means 1.0.
	/// The lower bound of the percentage range specified as parameter of the constructor is inclusive.
	/// The error message must be localized with the key "ValidationError_MinPercentageInclusive_Message" and must not contain additional arguments.
	/// In case of a validation error with a value of a type, which is not supported, a standard error message is used.
	/// In case of a validation error with a value of a supported type but with a null value no error occurs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class LantavoMinPercentageInclusiveAttribute : LantavoLimitAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoMinPercentageInclusiveAttribute"/> class.
		/// </summary>
		/// <param name="limit"> The lower bound of a value range, which is inclusive. </param>
		public LantavoMinPercentageInclusiveAttribute(double limit)
			: base(limit, true, false, ValueKind.Percentage)
		{}
	}
}
