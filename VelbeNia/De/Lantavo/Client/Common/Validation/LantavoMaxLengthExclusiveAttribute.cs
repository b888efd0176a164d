using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides length validation for parameters of type sbyte, byte, short, ushort, int, uint, long, ulong, float, double with <see cref="LantavoMaxLengthExclusiveAttribute"/>.
	/// The upper bound of the length range specified as parameter of the constructor is exclusive.
	/// The error message must be localized with the key "ValidationError_MaxLengthExclusive_Message" and must not contain additional arguments.
	/// In case of a validation error with a value of a type, which is not supported, a standard error message is used.
	/// In case of a validation error with a value of a supported type but with a null value no error occurs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class LantavoMaxLengthExclusiveAttribute : LantavoLimitAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoMaxLengthExclusiveAttribute"/> class.
		/// </summary>
		/// <param name="limit"> The upper bound of a value range, which is exclusive. </param>
		public LantavoMaxLengthExclusiveAttribute(double limit)
			: base(limit, false, true, ValueKind.Length)
		{}
	}
}
