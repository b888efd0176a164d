/*
 * Holds only the change-notification callback, matching the full callback contract's signature.
 */
namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackChanges
    {
        #region changes
        void ServiceInformChanges(LantavoChanges changesObject);
        #endregion changes
    }
}
