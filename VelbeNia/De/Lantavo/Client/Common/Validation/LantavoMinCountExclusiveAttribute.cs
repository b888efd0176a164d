using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides count validation for parameters of type sbyte, byte, short, ushort, int, uint, long, ulong, float and double with <see cref="LantavoMinCountExclusiveAttribute"/>. Note that nan is also valid.
	/// The lower bound of the count range specified as parameter of the constructor is exclusive.
	/// The error message must be localized with the key "ValidationError_MinCountExclusive_Message" and must not contain additional arguments.
	/// In case of a validation error with a value of a type, which is not supported, a standard error message is used.
	/// In case of a validation error with a value of a supported type but with a null value no error occurs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class LantavoMinCountExclusiveAttribute : LantavoLimitAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoMinCountExclusiveAttribute"/> class.
		/// </summary>
		/// <param name="limit"> The lower bound of a value range, which is exclusive. </param>
		public LantavoMinCountExclusiveAttribute(double limit)
			: base(limit, false, false, ValueKind.Count)
		{}
	}
}
