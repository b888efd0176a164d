using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides percentage validation for parameters of type sbyte, byte, short, ushort, int, uint, long, ulong, float and double with <see cref="LantavoMinPercentageExclusiveAttribute"/> .
	/// A percentage is normalized in a way so that 0 % means 0.0 and concerning <see cref="LantavoMinPercentageExclusiveAttribute"/> 100 % means 1.0.
	/// The lower bound of the percentage range specified as parameter of the constructor is exclusive.
	/// The error message must be localized with the key "ValidationError_MinPercentageExclusive_Message" and must not contain additional arguments.
	/// In case of a validation error with a value of a type, which is not supported, a standard error message is used.
	/// In case of a validation error with a value of a supported type but with a null value no error occurs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class LantavoMinPercentageExclusiveAttribute : LantavoLimitAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoMinPercentageExclusiveAttribute"/> class.
		/// </summary>
		/// <param name="limit"> The lower bound of a value range, which is exclusive. </param>
		public LantavoMinPercentageExclusiveAttribute(double limit)
			: base(limit, false, false, ValueKind.Percentage)
		{}
	}
}
