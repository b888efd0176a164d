using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using De.Lantavo.Client.Common.Validation;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  /// <summary>
  /// View model base class for controls.
  /// </summary>
  public abstract class LantavoControlViewModel : LantavoControlViewModelBase, ILantavoDirtyIssuesProvider, ILantavoTriggerUiValidation, IDataErrorInfo
  {
    #region Constructors

    /// <summary>
    /// Create a new <see cref="LantavoControlViewModel"/> instance.
    /// </summary>
    protected LantavoControlViewModel()
    {
    }

    #endregion

    #region ILantavoDirtyIssuesProvider

    /// <summary>
    /// Get the header text for the dirty issues that are produced by the value provider. 
    /// If it returns an empty text, the method <see cref="GetDirtyIssues"/> is assumed to return an empty collection and no dirty issues will be added.
    /// </summary>
    /// <returns>The generated header text or null for no dirty issues.</returns>
    public virtual string GetDirtyIssuesHeader() => null;

    /// <summary>
    /// Get the collection of current dirty issues.
    /// </summary>
    /// <returns>Collection of current dirty issues or null for no dirty issues.</returns>
    public virtual Collection<string> GetDirtyIssues() => null;

    /// <summary>
    /// Reset the value provider by removing all dirty issues.
    /// </summary>
    public virtual void ResetDirtyIssues()
    {
    }

    #endregion
      /// <inheritdoc cref="ILantavoTriggerUiValidation.TriggerUiValidation"/>
    public void TriggerUiValidation(string propertyName) => OnPropertyChanged(propertyName);

    #region IDataErrorInfo

    /// <inheritdoc cref="IDataErrorInfo.Error"/>
    public string Error => string.Empty;

    /// <inheritdoc cref="IDataErrorInfo.this[string]"/>
    public string this[string columnName] => ValidationErrorMessage(this, columnName) ?? string.Empty;

    #endregion

    #region Validation setup

    /// <summary>
    /// Determines whether property of source has validation error and retrieves error message.
    /// </summary>
    /// <param name="source">Object instance</param>
    /// <param name="propertyName">Property name</param>
    /// <returns>Error message. Nullable reference.</returns>
    public static string ValidationErrorMessage(object source, string propertyName)
    {
      (var isValid, var validationResults) = IsValid2(source, propertyName);
      // When validation fails, only the first result's message is returned, so a property with
      // several failing attributes shows just one error. A failure always yields at least one
      // result.
      if(isValid is false)
        return validationResults[0].ErrorMessage;

      // Null here becomes string.Empty in the indexer, which WPF binding treats as "no error".
      return null;
    }

    /// <summary>
    /// Determines whether property of source is valid.
    /// </summary>
    /// <param name="source">Object instance</param>
    /// <param name="propertyName">Property name</param>
    /// <returns>True, if property is valid; otherwise false.</returns>
    public static bool IsValid(object source, string propertyName) => IsValid2(source, propertyName).Item1;

    /// <summary>
    /// Determines whether property of source is valid.
    /// </summary>
    /// <param name="source">Object instance that validates</param>
    /// <param name="propertyName">(string) Name of property to be validated.</param>
    /// <returns>
    /// True, if property is valid; otherwise false.
    /// Together with the collection of validation results.
    /// </returns>
    public static (bool, Collection<ValidationResult>) IsValid2(object source, string propertyName)
    {
      // The property is looked up by name on the runtime type. An unknown name makes GetProperty
      // return null, and the GetValue call then throws instead of reporting invalid.
      var value = GetPropertyValue(source, propertyName);
      // MemberName tells the validator which property's attributes to apply. Without it
      // TryValidateProperty rejects the context.
      var ctx = new ValidationContext(source) { MemberName = propertyName, };
      var results = new Collection<ValidationResult>();
      // Only the attributes of this one property are checked; class-level rules are not run here.
      return (Validator.TryValidateProperty(value, ctx, results), results);
    }

    /// <summary>
    /// Determines validity of source.
    /// </summary>
    /// <returns>True, if object is valid; otherwise false.</returns>
    public virtual bool IsValid()
    {
      // Whole-object check used outside binding, for example before saving. The results are
      // discarded, so only the flag reaches the caller.
      var context = new ValidationContext(this);
      var results = new Collection<ValidationResult>();
      // The last argument true makes all attributes run, not only Required. With false, range or
      // length rules would be skipped.
      return Validator.TryValidateObject(this, context, results, true);
    }

    /// <summary>
    /// Get property value of source.
    /// </summary>
    /// <param name="source">Object</param>
    /// <param name="propertyName">Property name</param>
    /// <returns>Value of property.</returns>
    private static object GetPropertyValue(object source, string propertyName) =>
      source.GetType()
        .GetProperty(propertyName)
        .GetValue(source, null);

    /// <summary>
    /// Std. impl. of <see cref="IDataErrorInfo"/>.
    /// </summary>
    /// <param name="propertyName">Property name</param>
    /// <returns>Error message on invalid property; string.Empty on valid property.</returns>
    protected virtual string OnValidate(string propertyName)
    {
      // Same check as the static path, but bound to this instance; unlike ValidationErrorMessage
      // it returns string.Empty rather than null on success.
      var ctx = new ValidationContext(this) { MemberName = propertyName };
      var results = new Collection<ValidationResult>();
      // On failure only the first message is shown.
      return Validator.TryValidateProperty(GetPropertyValue(this, propertyName), ctx, results)
        ? string.Empty
        : results[0].ErrorMessage;
    }

    #endregion
  }
}
