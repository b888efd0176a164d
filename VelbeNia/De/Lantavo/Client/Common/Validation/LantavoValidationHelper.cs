using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace De.Lantavo.Client.Common.Validation
{
	/// <summary>
	/// A simple way to implement <see cref="ValidationAttribute"/>s which use the instance of their validated property.
	/// </summary>
	/// <typeparam name="TInstance"></typeparam>
	public class LantavoValidationHelper<TInstance> where TInstance : class, INotifyPropertyChanged, ILantavoTriggerUiValidation
	{
		private readonly Func<object, ValidationContext, TInstance, bool?> _checkValidity;
		private readonly string[] _observedPropertyNames;

		/// <summary>
		/// Is initialized? Details: <see cref="TryInitialize"/>.
		/// </summary>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// The instance of the validated property, which is set, if the <see cref="ValidationAttribute"/> was used with it.
		/// Initialized in time for instance of <see cref="ValidationAttribute.IsValid(object)"/>. 
		/// </summary>
		public TInstance Instance { get; private set; }

		/// <summary>
		/// The name of the validated property, which is set, if the <see cref="ValidationAttribute"/> was used with it.
		/// Initialized in time for instance of <see cref="ValidationAttribute.IsValid(object)"/>. 
		/// </summary>
		public string MemberName { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="checkValidity">
		/// Delegate to check the original prop's value AND the instance of the original prop.
		/// </param>
		/// <param name="observedPropertyNames">
		/// These properties are observed by the helper and the UI validation is triggered, if they've changed.
		/// </param>
		public LantavoValidationHelper(Func<object, ValidationContext, TInstance, bool?> checkValidity, params string[] observedPropertyNames)
		{
			// A null delegate means every value is valid once an instance is known. Null observed
			// names mean nothing is watched.
			_checkValidity = checkValidity ?? ((value, context, instance) => true);
			_observedPropertyNames = observedPropertyNames ?? new string[]{};

			IsInitialized = false;
			Instance = null;
			MemberName = null;
		}

		/// <inheritdoc cref="ValidationAttribute.IsValid" />
		public bool? CheckValidity(object value, ValidationContext validationContext)
		{
			TryInitialize(validationContext);
			// Until an instance is known this returns null, which the base attribute turns into
			// the traced fallback error.
			return Instance == null ? null : _checkValidity(value, validationContext, Instance);
		}

		/// <summary>
		/// <para>
		/// Initialize the helper with information of it's given <see cref="ValidationContext"/>. It can only be initialized
		/// once, so it will not perform any actions after the first initialization. The reason for initialization and for the
		/// extra <see cref="IsInitialized"/> flag is, that the extracted instance must be passed to concrete
		/// <see cref="ValidationAttribute"/> (Not the helper) to let them implement it's concret validation. (See e.g. the
		/// implementation of the derived classes of <see cref="LantavoLimitAttribute"/>.
		/// </para>
		/// <para>
		/// (Normally the instance inside <see cref="ValidationContext.ObjectInstance"/> would be set just in time for the
		/// complete validation (including the concret <see cref="ValidationAttribute.IsValid(object)"/>-implementation), but
		/// this option was only added in .NET Framework versions later than 4.6.1 and InfraGistics just has not much fun with
		/// this. So we can't access this instance directly inside <see cref="ValidationAttribute.IsValid(object)"/> anymore.
		/// </para>
		/// </summary>
		/// <param name="validationContext"></param>
		public void TryInitialize(ValidationContext validationContext)
		{
			// Only the first usable context binds the helper. Later contexts never rebind it, even
			// when their ObjectInstance is a different object.
			if (IsInitialized || validationContext == null)
			{
				// Cannot be changed after first initialization and null validation contexts are bad.
				// Trace containing messages should have been placed at post initialization checks.
				return;
			}

			// When ObjectInstance is not a TInstance, the helper stays uninitialized and tries
			// again on the next validation.
			Instance = validationContext.ObjectInstance as TInstance;
			if (Instance != null)
			{
				MemberName = validationContext.MemberName;
				// From here on, changes to the observed properties of this instance revalidate
				// MemberName.
				Instance.PropertyChanged += Instance_PropertyChanged;
				IsInitialized = true;
			}
		}

		private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e == null)
			{
				return;
			}
			// Only the listed properties trigger revalidation, so a member whose validity depends
			// on another property is refreshed when that property changes.
			if (_observedPropertyNames.Contains(e.PropertyName))
			{
				Instance.TriggerUiValidation(MemberName);
			}
		}
	}
}
