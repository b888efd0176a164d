using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common.Model;
using Ninject;
using Xunit;

namespace Lantavo.Tests.Client
{
    /// <summary>
    /// A change the server pushes makes the controllers registered for it fetch again.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoClientChangesTests
    {
        [Fact]
        public async Task PushedChangeMakesTheControllerFetchAgain()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoClientComposition.Start(signalR: true);
            var connection = kernel.Get<ILantavoConnectionController>();
            var foldingPresets = kernel.Get<ILantavoListEntryController<LantavoFoldingPreset>>();
            Assert.True(LantavoClientComposition.WaitFor(() => connection.IsLoggedOn));
            Assert.Empty(foldingPresets.AllListEntries);

            // Storing sends the preset only; the list fills when the server's change notice
            // makes the controller fetch the presets again.
            var stored = await foldingPresets.AddOrUpdateListEntryAsync(new LantavoFoldingPreset { DisplayName = "Z-fold", IsVisible = true, IsActive = true });

            Assert.True(stored.Single().Item2 > 0);
            Assert.True(LantavoClientComposition.WaitFor(() => foldingPresets.AllListEntries.Any(x => x.DisplayName == "Z-fold")));
        }
    }
}
