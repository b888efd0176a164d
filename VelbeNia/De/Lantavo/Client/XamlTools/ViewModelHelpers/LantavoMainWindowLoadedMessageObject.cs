/*
 * Declares an empty class with no members, so instances carry no data.
 */
namespace De.Lantavo.Client.XamlTools.ViewModelHelpers{
    public class LantavoMainWindowLoadedMessageObject{}
}
