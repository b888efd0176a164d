using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides validation for parameters of type string with <see cref="LantavoMaxStringLengthAttribute"/>, whereby the length is the number of chars in the given string. A string with a length greater than the maximum length is invalid, a string with a length smaller or equal to the maximum length is valid.
	/// The error message must not contain arguments in addition to the member name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class LantavoMaxStringLengthAttribute : LantavoStringLengthAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoMaxStringLengthAttribute"/> class
		/// </summary>
		/// <param name="maxStringLength"> The upper bound of the string length. </param>
		public LantavoMaxStringLengthAttribute(uint maxStringLength)
			: base(0, maxStringLength)
		{}
	}
}
