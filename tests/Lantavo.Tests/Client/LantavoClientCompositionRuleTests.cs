/*
 * Builds a kernel from the client module without calling InitializeControllers, so no logon runs,
 * and checks which controllers it yields; separately it checks the changes manager's registration
 * rules directly.
 */
using System;
using System.IO;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;
using Xunit;

namespace Lantavo.Tests.Client
{
    /// <summary>
    /// Rules of the composition: only the controllers the host enables are built, and the changes
    /// manager takes one refetch helper per defined change.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoClientCompositionRuleTests
    {
        [Fact]
        public void ControllerTheHostDoesNotEnableResolvesToNull()
        {
            // The setting controller is enabled here, so the file is removed first and the
            // controller builds its setting from the app config, as in the other client tests.
            LantavoClientComposition.DeleteSettingFile();
            // Only the setting and connection controllers are enabled, and the null hook leaves
            // the module's own communication bindings in place.
            var module = new LantavoClientNinjectModule<LantavoWpfClientSettingBase>(false, LantavoAccountingStorageKey.None,
                Path.Combine(Path.GetTempPath(), "LantavoClientTests"), null,
                typeof(ILantavoClientSettingController<LantavoWpfClientSettingBase>), typeof(ILantavoConnectionController));
            using var kernel = new StandardKernel(module);

            // The mailbox controller is not in the enabled list, so the test expects null rather
            // than an activation error.
            Assert.Null(kernel.Get<ILantavoMailboxController>());
            Assert.NotNull(kernel.Get<ILantavoConnectionController>());
            // The scan accounting controller is not in the enabled list either, yet the test
            // expects a built instance of it.
            Assert.IsType<LantavoScanAccountingController>(kernel.Get<ILantavoScanAccountingController>());
        }

        [Fact]
        public void ChangesManagerTakesOneHelperPerDefinedChange()
        {
            var changesManager = (ILantavoChangesManagerBase<LantavoChanges>)new LantavoChangesManager();
            var helper = new LantavoTaskExecutionHelper("first");
            changesManager.Register(LantavoChanges.FoldingPreset, helper);

            // Registering the same helper again for the same change is expected to pass.
            changesManager.Register(LantavoChanges.FoldingPreset, helper);
            // A different helper for a change that already has one is refused.
            Assert.Throws<InvalidOperationException>(() => changesManager.Register(LantavoChanges.FoldingPreset, new LantavoTaskExecutionHelper("second")));
            // None is not a defined change, so it is rejected as an argument.
            Assert.Throws<ArgumentException>(() => changesManager.Register(LantavoChanges.None, helper));
        }
    }
}
