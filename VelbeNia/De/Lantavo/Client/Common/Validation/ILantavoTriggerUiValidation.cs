namespace De.Lantavo.Client.Common.Validation
{
    /// <summary>Lets a validation helper make the user interface validate a property again.</summary>
    public interface ILantavoTriggerUiValidation
    {
        void TriggerUiValidation(string propertyName);
    }
}
