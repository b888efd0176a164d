/*
 * Required-field validation attribute whose error message comes from a resource on the Language
 * type, not a fixed string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SolraNia;

namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// Attribute that ensures that the annotated value has a value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public sealed class LocalizedRequiredAttribute : RequiredAttribute {
		private const string _errorMessageRequiredFieldResourceKey = "ValidationError_RequiredField_Message";

		private static readonly Type _errorMessageResourceType = typeof(Language);

		/// <summary>
		/// Parameterless use takes the shared required-field message key.
		/// </summary>
		public LocalizedRequiredAttribute()
			: this(_errorMessageRequiredFieldResourceKey) {
		}

		/// <summary>
		/// DataAnnotations resolves the message only when name and type are both set.
		/// </summary>
		public LocalizedRequiredAttribute(string errorMessageResourceName) {
			ErrorMessageResourceName = errorMessageResourceName;
			ErrorMessageResourceType = _errorMessageResourceType;
		}
	}
}
