using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// Provides localized validation with <see cref="LantavoLocalizedValidationAttribute"/>.
	/// The error message must not contain arguments in addition to the member name.
	/// In case the member to validate is of unsupported type a standard error message is used.
	/// In case the member to validate is of supported type but with a null value no error occurs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
	public abstract class LantavoLocalizedValidationAttribute : ValidationAttribute
	{
		#region Resources.

		/// <summary>
		/// Fallback key, used when a derived class sets no key of its own or when its message
		/// cannot be formatted.
		/// </summary>
		private const string _errorMessageInvalidResourceKey = "ValidationError_Invalid_Message";
		/// <summary>
		/// Returned as the message whenever validation cannot run, so the UI still shows an error
		/// instead of treating the value as valid.
		/// </summary>
		private const string _errorMessageForThisCannotHappenCase = "!";

		#endregion

		/// <summary>
		/// Checks whether the given value is valid, or not.
		/// The 'type' check of the values has been done before this method is called.
		/// </summary>
		/// <param name="value"> The value to validate. </param>
		/// <param name="validationContext"> The context containing data about the validated object and other information about the validation. </param>
		/// <returns> <c>true</c> means valid, <c>false</c> means not valid, <c>null</c> means to fall back using the standard error message. </returns>
		protected abstract bool? CheckValidity(object value, ValidationContext validationContext);

		/// <summary>
		/// Gets or sets the error message resource key to be used in case of a validation error.
		/// This has to be initialized in the constructor by calling the base class constructor with the appropriate error message.
		/// </summary>
		public string ErrorMessageResourceKey
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets or sets the additional error message arguments, besides the member name, to be used in case of a validation error.
		/// This has to be initialized in the constructor. The constructor may start with setting this property to <c>null</c>.
		/// </summary>
		public IEnumerable<Func<CultureInfo, LantavoUnitsInfo, string>> ErrorMessageArgumentMakers
		{
			get;
			protected set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoLocalizedValidationAttribute"/> class.
		/// </summary>
		protected LantavoLocalizedValidationAttribute()
		{
			// Derived constructors are expected to overwrite both values; until then a failure
			// shows the generic message with the member name only.
			ErrorMessageResourceKey = _errorMessageInvalidResourceKey;
			ErrorMessageArgumentMakers = null;
		}

		/// <summary>
		/// Performs the actual validation.
		/// </summary>
		/// <param name="value"> The value to validate. </param>
		/// <param name="validationContext"> The context containing data about the validated object and other information about the validation. </param>
		/// <returns> <see cref="ValidationResult.Success" /> in case of valid values, a <see cref="ValidationResult" /> with an error message otherwise. </returns>
		protected sealed override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			var isValid = CheckValidity(value, validationContext);

			// Null from CheckValidity means the value could not be judged, for example an
			// unsupported type. It is traced and reported as an error with the fallback text.
			if (!isValid.HasValue)
			{
				LantavoTracer.TraceThisCannotHappen("Validation could not be performed. (Member to validate: {0}.{1})", validationContext == null ? "?" : validationContext.ObjectType.Name, validationContext == null ? "?" : validationContext.MemberName);
				return new ValidationResult(_errorMessageForThisCannotHappenCase);
			}
			if (isValid.Value)
			{
				return ValidationResult.Success;
			}

			// Validation is not valid here.

			if (validationContext == null)
			{
				LantavoTracer.TraceThisCannotHappen("ValidationContext is null. (Member to validate: ?)");
				return new ValidationResult(_errorMessageForThisCannotHappenCase);
			}

			// The shown member name is the localized text of the member's resource key attribute.
			// Without that attribute, or when it yields null, the raw property name is used.
			var resourceKeyAttribute = LantavoResourceKeyAttribute.GetAttribute(validationContext.ObjectType, validationContext.MemberName);

			var memberName = default(string);
			if (resourceKeyAttribute != null)
			{
				memberName = resourceKeyAttribute.GetLocalizedString(LantavoLocalization.CurrentCulture.Culture);
			}
			else
			{
				LantavoTracer.TraceError("Missing {0} for member {2} of {1}.", "LantavoResourceKeyAttribute", validationContext.ObjectType.Name, validationContext.MemberName);
			}
			if (memberName == null)
			{
				memberName = validationContext.MemberName;
			}

			// Argument makers run only when validation fails, with the culture and units current
			// at that moment, so a message built after a language or unit switch uses the new
			// settings. A null maker gives a null argument.
			var additionalMessageArguments = ErrorMessageArgumentMakers == null ? new List<string>() : ErrorMessageArgumentMakers.Select(maker => maker == null ? null : maker(LantavoLocalization.CurrentCulture.Culture, LantavoConversion.CurrentSystem)).ToList();
			// The member name must be placeholder {0}; the maker results follow as {1}, {2} and so
			// on, in maker order.
			additionalMessageArguments.Insert(0, memberName);

			// There are three levels: the specific key with all arguments, then the generic key
			// with the member name only, then the fixed fallback text. Each level is tried only
			// when the one before returned null.
			var errorMessageParameter = ComposeErrorMessage(ErrorMessageResourceKey, additionalMessageArguments.ToArray()) ?? ComposeErrorMessage(_errorMessageInvalidResourceKey, new object[] { memberName }) ?? _errorMessageForThisCannotHappenCase;

			return new ValidationResult(errorMessageParameter);
		}

		/// <summary>
		/// Initializes a new localized error message with the given message and the given arguments.
		/// The first argument as the message is the member name in which the validation failed specified by <see cref="IsValid(object, ValidationContext)"/>.
		/// A derived class may append additional arguments in its own constructor.
		/// </summary>
		/// <param name="messageResourceKey"> Resource key for error message of the validation of the derived class. </param>
		/// <param name="messageArguments"> The error message arguments of the derived class. The first elements represents the member name. </param>
		/// <returns> The localized error message. </returns>
		private static string ComposeErrorMessage(string messageResourceKey, object[] messageArguments)
		{
			var cultureInfo = LantavoLocalization.CurrentCulture.Culture;
			var localizedString = cultureInfo.GetLocalizedStringForKeyWithHint(messageResourceKey, nameof(LantavoLocalizedValidationAttribute));
			try
			{
				// A format string that refers to more arguments than were supplied throws
				// FormatException. That exception and ArgumentNullException are caught so the
				// caller can fall back.
				return cultureInfo.Format(localizedString, messageArguments);
			}
			catch (ArgumentNullException) { }
			catch (FormatException) { }
			// GuardedFormat is used for the trace text so that logging the bad format cannot throw
			// as well.
			LantavoTracer.TraceError($"in validation error message: {LantavoNewToolsPortable.GuardedFormat(CultureInfo.InvariantCulture, localizedString, messageArguments)}");
			return null;
		}
	}
}
