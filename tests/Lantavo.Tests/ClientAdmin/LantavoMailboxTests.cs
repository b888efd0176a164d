using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using Lantavo.Tests.Client;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientAdmin
{
    /// <summary>
    /// Mailboxes the server offers are created, browsed (answers by callback), tested,
    /// filled with the server's files and emptied; a mailbox that needs a sign-in is asked for it;
    /// a local folder is browsed as a mailbox by the file system module.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoMailboxTests : IDisposable
    {
        /// <summary>
        /// Controllers enabled for the mailbox tests on top of the client's default set.
        /// </summary>
        private static readonly Type[] MailboxControllerTypes =
        {
            typeof(ILantavoMailboxController), typeof(ILantavoUserAccountingController), typeof(ILantavoSettingController),
            typeof(ILantavoMasterSecretEncryptionProvider), typeof(ILantavoFileSystemManager)
        };

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh, uniquely named
        /// folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("lantavo-mailbox-").FullName;

        /// <summary>
        /// Lays out one root file and one subfolder with one file; the browsing assertions count on
        /// exactly this layout.
        /// </summary>
        public LantavoMailboxTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "scans"));
            File.WriteAllText(Path.Combine(_folder, "scans", "a.pdf"), "a");
            File.WriteAllText(Path.Combine(_folder, "readme.txt"), "r");
        }

        /// <summary>
        /// The deletion is recursive, so it also removes anything a test added, such as the traces
        /// folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Hands the request a callback that completes the TaskCompletionSource with the objects
        /// and the error. It then waits up to 20 seconds and fails the test if no answer came.
        /// Reading Result after a successful Wait no longer blocks.
        /// </summary>
        private static (IEnumerable<LantavoMailboxObject> Objects, LantavoMailboxError Error) Await(Action<Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxError>> request)
        {
            var answer = new TaskCompletionSource<(IEnumerable<LantavoMailboxObject>, LantavoMailboxError)>();
            request((objects, error) => answer.TrySetResult((objects, error)));
            Assert.True(answer.Task.Wait(20000));
            return answer.Task.Result;
        }

        [Fact]
        public async Task MailboxIsCreatedBrowsedFilledAndEmptied()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoAdminComposition.Start(MailboxControllerTypes);
            var mailboxes = kernel.Get<ILantavoMailboxController>();
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn && mailboxes.AvailableMailboxModules.Any()));

            // The client's extended module type is sent as the contract's mailbox type.
            var module = mailboxes.AvailableMailboxModules.Single();
            var mailbox = mailboxes.CreateNewMailbox(new LantavoMailboxType(module.DisplayName, module.LocalizationKey, module.MailboxTypeId, module.Group,
                module.RequiredFields, module.OptionalFields, module.SupportedMailboxActions, module.DefaultPort, module.MailboxLogo));
            // The mailbox's root is the test folder, so the server's module browses the files laid
            // out in the constructor.
            mailbox.RootFolder = _folder;
            mailboxes.AddOrUpdateListEntry(mailbox);
            // Waits for the entry to come back from the server with the same Id and the root
            // folder kept.
            Assert.True(LantavoClientComposition.WaitFor(() => mailboxes.AvailableMailboxes.Any(m => m.Id == mailbox.Id && m.RootFolder == _folder)));

            var root = Await(callback => mailboxes.GetRootObjectForMailboxRoot(mailbox.Id, callback)).Objects.Single();
            Assert.True(root.IsRoot);
            var children = Await(callback => mailboxes.GetChildrenForMailboxObject(root, callback)).Objects.ToList();
            // The pairs are compared in order, so the children must arrive as readme.txt (a file)
            // followed by scans (a folder).
            Assert.Equal(new[] { ("readme.txt", true), ("scans", false) }, children.Select(c => (c.DisplayName, c.IsFile)));
            var scans = Await(callback => mailboxes.GetChildrenForMailboxObject(children.Single(c => !c.IsFile), callback)).Objects;
            Assert.Equal("a.pdf", scans.Single().DisplayName);

            // The connection test answers through the mailbox's state.
            mailboxes.TestMailboxConnection(Guid.NewGuid(), mailbox.Id);
            // The result lands in the mailbox's LastValidState in AllMailboxes, not in a callback.
            Assert.True(LantavoClientComposition.WaitFor(() => mailboxes.AllMailboxes.Single(m => m.Id == mailbox.Id).LastValidState == LantavoMailboxConnectionState.Finished));

            // The server's own files go into the mailbox, then the mailbox is emptied.
            var uploaded = new TaskCompletionSource<LantavoServerFileUploadFinishedEventArgs>();
            mailboxes.ServerFileUploadFinished += (sender, e) => uploaded.TrySetResult(e);
            var requestId = Guid.NewGuid();
            // Trace files go into a "traces" subfolder under the mailbox root.
            mailboxes.CustomFilesToMailbox(requestId, LantavoCustomUploadCategory.TraceFiles, mailbox.Id, "traces");
            Assert.True(uploaded.Task.Wait(20000));
            Assert.True(uploaded.Task.Result.Success);
            // Exactly one file matching TraceFiles_*.txt must be written there.
            Assert.Single(Directory.GetFiles(Path.Combine(_folder, "traces"), "TraceFiles_*.txt"));
            mailboxes.EmptyMailbox(mailbox.Id);
            // Checked right after EmptyMailbox: the root must be left with no files or folders,
            // including scans and traces.
            Assert.Empty(Directory.EnumerateFileSystemEntries(_folder));
        }

        [Fact]
        public async Task MailboxThatNeedsASignInFailsWhenTheClientCancelsIt()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoAdminComposition.Start(MailboxControllerTypes);
            var mailboxes = kernel.Get<ILantavoMailboxController>();
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn));
            // A mailbox in the Cloud group, which the server answers with a sign-in request.
            var cloud = new LantavoMailboxInfo(2, "Cloud", false, LantavoMailboxGroup.Cloud, null);
            mailboxes.AddOrUpdateListEntry(cloud);
            // This waits on AllMailboxes; the created mailbox in the other test is waited for in
            // AvailableMailboxes.
            Assert.True(LantavoClientComposition.WaitFor(() => mailboxes.AllMailboxes.Any(m => m.DisplayName == "Cloud")));

            // The server asks for a sign-in; the plain controller cancels it, and the request fails.
            var answer = Await(callback => mailboxes.GetRootObjectForMailboxRoot(mailboxes.AllMailboxes.Single(m => m.DisplayName == "Cloud").Id, callback));

            Assert.Null(answer.Objects);
            // Cancelling the sign-in leaves no objects and yields the SignInNecessary error type.
            Assert.Equal(LantavoMailboxErrorType.AuthenticationError_SignInNecessary, answer.Error.ErrorType);
        }

        [Fact]
        public void LocalFolderIsAMailboxOfTheFileSystemModule()
        {
            // Built straight from the manager, with the temp folder as the mailbox's name.
            var module = new LantavoFileSystemManager().CreateMailboxModule(new LantavoMailboxInfo(-1, _folder, true, LantavoMailboxGroup.Local, null));

            var root = module.GetRoot();
            var children = module.GetChildren(root).ToList();
            var scans = children.Single(c => !c.IsFile);

            // Sorted before comparing, so the order in which the file system lists entries does
            // not matter.
            Assert.Equal(new[] { "readme.txt", "scans" }, children.Select(c => c.DisplayName).OrderBy(n => n));
            Assert.Equal("a.pdf", module.GetChildren(scans).Single().DisplayName);
            // The parent of the subfolder resolves to the same full path as the root.
            Assert.Equal(root.FullPath, module.GetParent(scans).FullPath);
            // An info built like this one is rejected with ArgumentException instead of yielding a
            // module.
            Assert.Throws<ArgumentException>(() => new LantavoFileSystemManager().CreateMailboxModule(new LantavoMailboxInfo(1, "Server", false, LantavoMailboxGroup.Local, null)));
        }
    }
}
