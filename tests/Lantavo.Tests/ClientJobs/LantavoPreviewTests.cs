using System;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using Lantavo.Tests.Client;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientJobs
{
    /// <summary>
    /// Job 21 (previews): the preview controller's cache manager writes its placeholder images
    /// with System.Drawing when it is made, which needs GDI+ (Windows). Here the placeholders load
    /// from the resources and the drawing library refuses; the preview request, download into the
    /// preview cache and hand-over are followed through the code.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoPreviewTests
    {
        [Fact]
        public async Task PreviewControllerNeedsGdiPlusForItsPlaceholderImages()
        {
            if (OperatingSystem.IsWindows())
            {
                return;
            }
            await using var server = await LantavoJobsComposition.StartServerAsync();

            var exception = Assert.Throws<ActivationException>(() => LantavoJobsComposition.Start(typeof(ILantavoPreviewController)));

            Assert.IsType<TypeInitializationException>(exception.InnerException);
            Assert.Contains("LantavoPreviewController", exception.Message);
        }
    }
}
