using System;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides validation for parameters of type string with <see cref="LantavoMinStringLengthAttribute"/>, whereby the length is the number of chars in the given string. A string with a lower length than the minimum length is invalid, a string with a length greater or equal to the minimum length is valid.
	/// The error message must not contain arguments in addition to the member name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class LantavoMinStringLengthAttribute : LantavoStringLengthAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoMinStringLengthAttribute"/> class.
		/// </summary>
		/// <param name="minStringLength"> The lower bound of the string length. </param>
		public LantavoMinStringLengthAttribute(uint minStringLength)
			: base(minStringLength, uint.MaxValue)
		{}
	}
}
