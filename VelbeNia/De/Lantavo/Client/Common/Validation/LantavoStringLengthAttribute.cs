using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides validation for parameters of type string with <see cref="LantavoStringLengthAttribute"/>.
	/// The length is the number of chars in the given string.
	/// Valid is a string with a length greater or equal to the lower bound and less or equal to the upper bound. A lower bound of 0 means that there is no lower bound a an upper bound of uint.MaxValue means that there is no upper bound.
	/// The error message must not contain arguments in addition to the member name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public class LantavoStringLengthAttribute : LantavoLocalizedValidationAttribute
	{
		#region Resources.

		private const string _errorMessageMinStringLengthResourceKey = "ValidationError_MinStringLength_Message";
		private const string _errorMessageMaxStringLengthResourceKey = "ValidationError_MaxStringLength_Message";
		private const string _errorMessageMinAndMaxStringLengthResourceKey = "ValidationError_MinAndMaxStringLength_Message";

		#endregion

		/// <summary>
		/// Gets or sets the upper bound of the string length.
		/// </summary>
		public uint MaxStringLength
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the lower bound of the string length.
		/// </summary>
		public uint MinStringLength
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoStringLengthAttribute"/> class with a lower bound of 0.
		/// </summary>
		/// <param name="maxStringLength"> The upper bound of the string length. </param>
		public LantavoStringLengthAttribute(uint maxStringLength)
			: this(0, maxStringLength)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoStringLengthAttribute"/> class.
		/// </summary>
		/// <param name="minStringLength"> The lower bound of the string length. </param>
		/// <param name="maxStringLength"> The upper bound of the string length. </param>
		public LantavoStringLengthAttribute(uint minStringLength, uint maxStringLength)
		{
			// Min and max may be exchanged here, if required.
			MinStringLength = Math.Min(minStringLength, maxStringLength);
			// Bounds given the wrong way round are swapped, for example (10, 3) becomes min 3 and
			// max 10.
			MaxStringLength = Math.Max(minStringLength, maxStringLength);
			// This must run after both bounds are set, because it picks the key from their final
			// values.
			PrepareErrorMessage();
		}

		/// <summary>
		/// Checks whether the given value is valid, or not.
		/// The 'type' check of the values has been done before this method is called.
		/// </summary>
		/// <param name="value"> The value to validate. </param>
		/// <param name="validationContext"> The context containing data about the validated object and other information about the validation. </param>
		/// <returns> <c>true</c> means valid, <c>false</c> means not valid, <c>null</c> means to fall back using the standard error message. </returns>
		protected override bool? CheckValidity(object value, ValidationContext validationContext)
		{
			var stringValue = value as string;

			// A null value is valid, so optional fields may be left empty. A non-string value
			// returns false, so it is reported as invalid. Both bounds are inclusive.
			return value == null || (stringValue != null && !(stringValue.Length < MinStringLength) && !(stringValue.Length > MaxStringLength));
		}

		private void PrepareErrorMessage()
		{
			// Local functions read the bounds and format them with the culture passed in when the
			// message is built. The units argument is ignored.
			string MakerForMinStringLength(CultureInfo c, LantavoUnitsInfo u) => MinStringLength.ToString("G", c);
			string MakerForMaxStringLength(CultureInfo c, LantavoUnitsInfo u) => MaxStringLength.ToString("G", c);

			// At most one of these three branches matches. With min 0 and max uint.MaxValue none
			// matches, and the base class's generic key with no extra arguments stays in effect.
			// Example: (5, uint.MaxValue) uses the min-only key with the argument "5".
			if (MinStringLength > 0 && MaxStringLength < uint.MaxValue)
			{
				ErrorMessageResourceKey = _errorMessageMinAndMaxStringLengthResourceKey;
				ErrorMessageArgumentMakers = new Func<CultureInfo, LantavoUnitsInfo, string>[] { MakerForMinStringLength, MakerForMaxStringLength };
			}
			if (MinStringLength == 0 && MaxStringLength != uint.MaxValue)
			{
				ErrorMessageResourceKey = _errorMessageMaxStringLengthResourceKey;
				ErrorMessageArgumentMakers = new Func<CultureInfo, LantavoUnitsInfo, string>[] { MakerForMaxStringLength };
			}
			if (MinStringLength != 0 && MaxStringLength == uint.MaxValue)
			{
				ErrorMessageResourceKey = _errorMessageMinStringLengthResourceKey;
				ErrorMessageArgumentMakers = new Func<CultureInfo, LantavoUnitsInfo, string>[] { MakerForMinStringLength };
			}
		}
	}
}
