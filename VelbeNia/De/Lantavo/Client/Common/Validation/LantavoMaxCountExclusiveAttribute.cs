using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides count validation for parameters of type sbyte, byte, short, ushort, int, uint, long, ulong, float, double with <see cref="LantavoMaxCountExclusiveAttribute"/>. Note that nan is also valid.
	/// The upper bound of the count range specified as parameter of the constructor is exclusive.
	/// The error message must be localized with the key "ValidationError_MaxCountExclusive_Message" and must not contain additional arguments.
	/// In case of a validation error with a value of a type, which is not supported, a standard error message is used.
	/// In case of a validation error with a value of a supported type but with a null value no error occurs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class LantavoMaxCountExclusiveAttribute : LantavoLimitAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoMaxCountExclusiveAttribute"/> class.
		/// </summary>
		/// <param name="limit"> The upper bound of a value range, which is exclusive. </param>
		public LantavoMaxCountExclusiveAttribute(double limit)
			: base(limit, false, true, ValueKind.Count)
		{}
	}
}
