/*
 * An empty class with no members, so an instance carries only its type.
 */
namespace De.Lantavo.Client.Common.Views
{
    public class LantavoPreviewZoomToFitMessageObject
    {
    }
}
