/*
 * Exercises the mailbox module wrapper against an in-memory backend that records the name of each
 * backend call in a queue. The wrapper gets the backend, a callback that receives sign-in requests
 * with their address, a callback that receives mailbox-info updates with a flag for a changed
 * secret, and a timeout. The tests check several things. Requests started together reach the
 * backend one at a time and in call order. A failure stays with its own request. A sign-in is
 * handed to the client and the request is repeated after the answer. An unanswered sign-in ends in
 * a timeout error. A backend error comes back without a retry. The tests also read the LogonOk
 * flag from the updates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Mailbox;
using Xunit;

namespace Lantavo.Tests.Contract
{
    /// <summary>
    /// Each test builds its own backend and its own wrapper in a using block, so no call list or
    /// status carries over from one test to another.
    /// </summary>
    public sealed class LantavoMailboxModuleWrapperTests
    {
        /// <summary>
        /// A mailbox backend in memory: one root folder with files, and a sign-in that is needed
        /// once when NeedsSignIn is set.
        /// </summary>
        private sealed class MemoryMailboxModule : ILantavoServerMailboxModule
        {
            /// <summary>
            /// The tests compare this list as a whole, so it shows both the order of the calls and
            /// their count. A retry after sign-in, for example, shows up as a second GetParent. In
            /// the sign-in test, FinishAuthentication arrives from a delayed task on another
            /// thread, so the list has to accept calls from more than one thread.
            /// </summary>
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
            /// <summary>
            /// While this is true, GetParent returns a sign-in address and no object.
            /// FinishAuthentication sets it to its canceled argument, so a sign-in that isn't
            /// canceled clears it and the repeated GetParent succeeds.
            /// </summary>
            public bool NeedsSignIn;
            /// <summary>
            /// When this is set, GetChildren returns this error with no children and no sign-in
            /// address.
            /// </summary>
            public LantavoMailboxError ChildrenError;
            /// <summary>
            /// Holds the authorization code passed to the last FinishAuthentication.
            /// </summary>
            public string SignedInWith;

            public MemoryMailboxModule()
            {
                // Id 5 matches the mailbox id of every object and file info in these tests. The
                // timeout test expects the wrapper's error to carry this id.
                MailboxInfo = new LantavoMailboxInfo(LantavoMailboxInfo.FileSystemModuleMailboxTypeId, "Inbox", true, LantavoMailboxGroup.Local, "scan####") { Id = 5 };
            }

            public LantavoMailboxInfo MailboxInfo { get; }
            public LantavoDeviceType DeviceType => LantavoDeviceType.LocalHardDrive;
            public bool Initialized { get; private set; }
            public bool UseSecureFileShredding { get; set; }

            public event EventHandler<LantavoAuthenticationNeededEventArgs> AuthenticationNeeded;
            public event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;
            public event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// A new object on every read, so callers never share an instance. The tests only check
            /// that the wrapper reports it as the root.
            /// </summary>
            private LantavoMailboxObject Root => new LantavoMailboxObject(5, "/", 0, "\\Mailbox\\Inbox", false, true, null, "Inbox");

            /// <summary>
            /// The result is (success = not canceled, "secret-" + code, "token-" + code). The
            /// sign-in test expects the wrapper to store the second item as the mailbox info's
            /// UserName in an update flagged as a secret, so code1 gives "secret-code1".
            /// </summary>
            public Tuple<bool, string, string> FinishAuthentication(Guid requestId, string authorizationCode, bool canceled)
            {
                Calls.Enqueue("FinishAuthentication");
                SignedInWith = authorizationCode;
                NeedsSignIn = canceled;
                return Tuple.Create(!canceled, "secret-" + authorizationCode, "token-" + authorizationCode);
            }

            public LantavoMailboxObject GetRoot(Guid customId)
            {
                Calls.Enqueue("GetRoot");
                // Keeps the first request busy while the test queues the next three. The exact
                // call order then shows that they waited for it instead of running alongside it.
                Thread.Sleep(50);
                return Root;
            }

            public Tuple<LantavoMailboxObject, Uri, LantavoMailboxError> GetParent(ILantavoFileInfoBasic sourceFileInfoBasic, Guid customId)
            {
                Calls.Enqueue("GetParent");
                // A non-null address with neither an object nor an error is how the backend asks
                // for a sign-in.
                return NeedsSignIn
                    ? Tuple.Create((LantavoMailboxObject)null, new Uri("http://127.0.0.1/sign-in"), (LantavoMailboxError)null)
                    : Tuple.Create(Root, (Uri)null, (LantavoMailboxError)null);
            }

            public Tuple<IEnumerable<LantavoMailboxObject>, Uri, LantavoMailboxError> GetChildren(ILantavoFileInfoBasic sourceFileInfoBasic, Guid customId)
            {
                Calls.Enqueue("GetChildren");
                if (ChildrenError != null)
                {
                    return Tuple.Create((IEnumerable<LantavoMailboxObject>)null, (Uri)null, ChildrenError);
                }
                // A single file child, which the ordering test identifies by its display name.
                var children = new[] { new LantavoMailboxObject(5, "/a.pdf", 10, "\\Mailbox\\Inbox\\a.pdf", true, false, null, "a.pdf") };
                return Tuple.Create((IEnumerable<LantavoMailboxObject>)children, (Uri)null, (LantavoMailboxError)null);
            }

            public string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic) => "/srv" + sourceFileInfoBasic.FullPath;
            /// <summary>
            /// Transfers, uploads and path tests are outside these tests and throw if reached.
            /// </summary>
            public void DownloadFile(LantavoMailboxRequest mailboxRequest, Guid? interactionId, Action<bool> callbackProcessTransferNeeded) => throw new NotSupportedException();
            public LantavoMailboxUploadHelper PrepareFileUpload(string fileDestinationFolder, string fileName, string outputFileTypeExtension, bool doIncrementFileName) => throw new NotSupportedException();
            public void UploadFile(LantavoMailboxRequest mailboxRequest) => throw new NotSupportedException();
            public void Initialize() => Initialized = true;
            public void EmptyMailbox() => Calls.Enqueue("EmptyMailbox");
            /// <summary>
            /// Records the call before throwing, so the call list still shows that the request ran.
            /// </summary>
            public void DeleteMailbox()
            {
                Calls.Enqueue("DeleteMailbox");
                throw new InvalidOperationException("mailbox in use");
            }
            public Tuple<bool, Uri, LantavoMailboxError> TestConnection(LantavoMailboxRequest mailboxRequest) => Tuple.Create(true, (Uri)null, (LantavoMailboxError)null);
            public Tuple<bool, string, Uri, LantavoMailboxError, string, string, int> TestPath(LantavoMailboxRequest mailboxRequest) => throw new NotSupportedException();
            public bool ZipMailbox(string destinationArchiveName) => false;
        }

        /// <summary>
        /// Every request targets the root object. The sign-in callback passes the request's
        /// RequestId back to FinishAuthentication.
        /// </summary>
        private static LantavoMailboxRequest Request(LantavoMailboxRequestType type) =>
            new LantavoMailboxRequest(type, new LantavoMailboxObject(5, "/", 0, "\\Mailbox\\Inbox", false, true, null, "Inbox"));

        [Fact]
        public async Task RequestsRunOneAfterAnotherInTheirOrder()
        {
            var module = new MemoryMailboxModule();
            var updates = new ConcurrentQueue<Tuple<LantavoMailboxInfo, bool>>();
            // The sign-in callback does nothing here. Each update is stored as (info, secret flag)
            // so the test can look for a non-secret LogonOk update.
            using (var wrapper = new LantavoMailboxModuleWrapper(module, (id, request, url) => { }, (info, secret) => updates.Enqueue(Tuple.Create(info, secret)), 1000))
            {
                // None of the four calls is awaited before the next one starts. All four are
                // therefore issued while GetRoot is still sleeping.
                var root = wrapper.GetRootAsync(Guid.NewGuid());
                var delete = wrapper.DeleteMailboxAsync();
                var children = wrapper.GetChildrenAsync(new LantavoFileInfoBasic(5, "/", 0, "Inbox"), Guid.NewGuid(), Request(LantavoMailboxRequestType.GetChildren));
                var empty = wrapper.EmptyMailboxAsync();

                Assert.True((await root).IsRoot);
                // A failed request reports its own error and the queue goes on.
                Assert.Equal("mailbox in use", (await Assert.ThrowsAsync<InvalidOperationException>(() => delete)).Message);
                // The ten-second bound makes a stalled queue fail the test instead of hanging it.
                var result = await children.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Null(result.Error);
                Assert.Equal("a.pdf", result.Children.Single().DisplayName);
                await empty.WaitAsync(TimeSpan.FromSeconds(10));
                // GetChildren and EmptyMailbox still ran after DeleteMailbox threw, and they ran
                // in the order they were called.
                Assert.Equal(new[] { "GetRoot", "DeleteMailbox", "GetChildren", "EmptyMailbox" }, module.Calls);
                // A successful request marks the mailbox as logged on.
                Assert.Contains(updates, u => !u.Item2 && u.Item1.Status.HasFlag(LantavoMailboxStatus.LogonOk));
            }
        }

        [Fact]
        public async Task SignInIsHandedToTheClientAndTheRequestRepeated()
        {
            var module = new MemoryMailboxModule { NeedsSignIn = true };
            var secrets = new ConcurrentQueue<LantavoMailboxInfo>();
            // Declared before it is assigned because the sign-in callback refers to it. That
            // callback only runs once a request needs sign-in, which is after construction.
            LantavoMailboxModuleWrapper wrapper = null;
            Uri signInAddress = null;
            // The client callback stores the address and answers 200 after the call with code1.
            // The timeout of 5000 leaves room for that delay.
            wrapper = new LantavoMailboxModuleWrapper(
                module,
                (clientId, request, url) =>
                {
                    signInAddress = url;
                    // The user answers later, from another thread.
                    Task.Delay(200).ContinueWith(_ => wrapper.FinishAuthentication(request.RequestId, "code1", false));
                },
                (info, secret) => { if (secret) secrets.Enqueue(info); },
                5000);
            using (wrapper)
            {
                // Trace: GetParent returns the sign-in address, and the wrapper passes it to the
                // client and waits. The client's answer reaches the backend's
                // FinishAuthentication, which clears NeedsSignIn. The wrapper then repeats
                // GetParent, which now returns the root.
                var result = await wrapper.GetParentAsync(new LantavoFileInfoBasic(5, "/a.pdf", 10, "a.pdf"), Guid.NewGuid(), Request(LantavoMailboxRequestType.GetParent));

                Assert.Equal(new Uri("http://127.0.0.1/sign-in"), signInAddress);
                Assert.Null(result.Error);
                Assert.True(result.Parent.IsRoot);
                // Exactly one sign-in and one repeat: the wrapper does not call GetParent again
                // while it is waiting for the answer.
                Assert.Equal(new[] { "GetParent", "FinishAuthentication", "GetParent" }, module.Calls);
                Assert.Equal("secret-code1", secrets.Single().UserName);
            }
        }

        [Fact]
        public async Task SignInWithoutAnswerTimesOut()
        {
            var module = new MemoryMailboxModule { NeedsSignIn = true };
            // LogonOk is set first so the test can see the timeout clear it.
            module.MailboxInfo.Status |= LantavoMailboxStatus.LogonOk;
            var updates = new ConcurrentQueue<LantavoMailboxInfo>();
            // The client never answers, and the short timeout of 100 makes the wait end quickly.
            using (var wrapper = new LantavoMailboxModuleWrapper(module, (id, request, url) => { }, (info, secret) => updates.Enqueue(info), 100))
            {
                var result = await wrapper.GetParentAsync(new LantavoFileInfoBasic(5, "/a.pdf", 10, "a.pdf"), Guid.NewGuid(), Request(LantavoMailboxRequestType.GetParent));

                Assert.Null(result.Parent);
                Assert.Equal(LantavoMailboxErrorType.AuthenticationTimedOut, result.Error.ErrorType);
                // The error carries the id from the backend's mailbox info.
                Assert.Equal(5, result.Error.MailboxId);
                // A timed-out sign-in no longer counts as logged on.
                Assert.False(updates.Single().Status.HasFlag(LantavoMailboxStatus.LogonOk));
            }
        }

        [Fact]
        public async Task FailedRequestReturnsTheBackendError()
        {
            // The backend reports a connection error carrying mailbox id 5.
            var module = new MemoryMailboxModule { ChildrenError = new LantavoMailboxError(LantavoMailboxErrorType.NonSpecificConnectionError, "share offline", 5) };
            // LogonOk is set first so the single update can show it being cleared.
            module.MailboxInfo.Status |= LantavoMailboxStatus.LogonOk;
            var updates = new ConcurrentQueue<LantavoMailboxInfo>();
            using (var wrapper = new LantavoMailboxModuleWrapper(module, (id, request, url) => { }, (info, secret) => updates.Enqueue(info), 100))
            {
                var result = await wrapper.GetChildrenAsync(new LantavoFileInfoBasic(5, "/", 0, "Inbox"), Guid.NewGuid(), Request(LantavoMailboxRequestType.GetChildren));

                Assert.Null(result.Children);
                // The wrapper returns the backend's error unchanged, message included.
                Assert.Equal("share offline", result.Error.Message);
                // A connection error is not retried, and the mailbox no longer counts as logged on.
                Assert.Single(module.Calls);
                Assert.False(updates.Single().Status.HasFlag(LantavoMailboxStatus.LogonOk));
            }
        }
    }
}
