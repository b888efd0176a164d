namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Requests previews of job file pages from the server and cancels them; the preview manager
    /// uses it as its proxy to the server.
    /// </summary>
    public interface ILantavoPreviewController : ILantavoController, ILantavoPreviewProxy
    {
    }
}
