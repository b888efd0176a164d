/*
 * Sends files inside one process, either between two LantavoFileTransferAssistant instances or
 * between a sender and a receiver worker. Proxies forward each sender call straight to the
 * receiver's handler, and the tests check the files written on the receiving side. Ordinary files
 * and XML that is not a print job arrive byte for byte, while a print job's XML header is left
 * out. A missing source and a cancellation each end with no partial target file. After a failed
 * open, the same interaction id can start again. Each test instance works in its own temporary
 * folder, which is deleted on Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using Xunit;

namespace Lantavo.Tests.Contract
{
    public sealed class LantavoFileTransferTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("lantavo-transfer-").FullName;

        /// <summary>
        /// Deletes the temporary folder and everything written into it.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// The sending assistant's proxy calls the receiving assistant, as the service does between
        /// client and server: the receiver opens the target and answers that it wants the bytes.
        /// </summary>
        private sealed class Link : IDisposable
        {
            public readonly LantavoFileTransferAssistant Sender;
            public readonly LantavoFileTransferAssistant Receiver;
            public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();
            public readonly ConcurrentQueue<int> Progress = new ConcurrentQueue<int>();
            public LantavoFileTransferEndedEventArgs Ended;
            public bool? ReceiverCanceled;

            public Link(string targetPath)
            {
                var factory = new LantavoFileSystemFactory();
                // The receiver never calls back to a sender, so its own proxy does nothing.
                Receiver = new LantavoFileTransferAssistant(new LantavoFileReceiverProxy((a, b, c, d, e, f) => { }, (a, b, c) => { }, (a, b, c) => { }, (a, b, c) => { }, (a, b, c, d) => { }), factory, 16);
                var proxy = new LantavoFileReceiverProxy(
                    (receiverId, interactionId, customId, category, fileInfo, option) =>
                    {
                        // The initiate call opens the target with the size the sender reports,
                        // then answers the sender with true so the transfer proceeds; the
                        // receiver's callback records whether the upload ended canceled.
                        Receiver.HandleInitiateSaveFile(interactionId, customId, targetPath, fileInfo.Size, canceled => ReceiverCanceled = canceled);
                        Sender.HandleProcessFileInteractionReply(interactionId, true);
                    },
                    (receiverId, interactionId, customId) => Receiver.HandleBeginSaveFile(interactionId),
                    (receiverId, interactionId, customId) => Receiver.HandleEndSaveFile(interactionId),
                    (receiverId, interactionId, customId) => Receiver.HandleCancelSaveFile(interactionId),
                    (receiverId, interactionId, customId, package) => Receiver.HandleSaveFilePackage(interactionId, package));
                Sender = new LantavoFileTransferAssistant(proxy, factory, 16);
                // Progress percentages are queued in order, so a test can read the last one.
                Sender.FileUploadSenderEvents.FileTransferProgressChanged += (s, e) => Progress.Enqueue(e.ProgressPercentage);
                Sender.FileUploadSenderEvents.FileTransferEnded += (s, e) => Ended = e;
                // TransferFinished releases the wait in Send.
                Sender.FileUploadSenderEvents.TransferFinished += (s, e) => Finished.Set();
            }

            public void Send(string sourcePath)
            {
                // The file info takes the current length of the file on disk.
                var source = new LantavoFileInfoBasic(0, sourcePath, new FileInfo(sourcePath).Length, Path.GetFileName(sourcePath));
                Sender.InitiateFileInteraction(Guid.NewGuid(), Guid.NewGuid(), LantavoInteractionCategory.JobSubmit, source, null, null);
                // Waits up to 10 seconds for the sender to finish.
                Assert.True(Finished.Wait(TimeSpan.FromSeconds(10)));
            }

            public void Dispose()
            {
                // The sender is disposed first, then the receiver.
                Sender.Dispose();
                Receiver.Dispose();
            }
        }

        private string Write(string name, byte[] content)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void FileArrivesByteIdenticalInPackages()
        {
            // The 1000 bytes are i * 7 cut to a byte, so the content varies from byte to byte.
            var content = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            var source = Write("source.bin", content);
            var target = Path.Combine(_dir, "target.bin");

            using (var link = new Link(target))
            {
                link.Send(source);

                Assert.Equal(content, File.ReadAllBytes(target));
                // The last progress report is 100 percent.
                Assert.Equal(100, link.Progress.Last());
                Assert.False(link.Ended.Canceled);
                Assert.Null(link.Ended.Exception);
                // The receiver's callback ran with canceled set to false.
                Assert.False(link.ReceiverCanceled);
            }
        }

        [Fact]
        public void XmlFileThatIsNoPrintJobArrivesUnchanged()
        {
            var content = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n<Settings>\n  <Value>1</Value>\n</Settings>\n");
            var source = Write("settings.xml", content);
            var target = Path.Combine(_dir, "settings-received.xml");

            using (var link = new Link(target))
            {
                link.Send(source);

                Assert.Equal(content, File.ReadAllBytes(target));
            }
        }

        [Fact]
        public void PrintJobHeaderIsNotSent()
        {
            // The file starts with an XML PrintJob header followed by 100 payload bytes.
            var header = "<?xml version=\"1.0\"?>\n<PrintJob>\n  <Page/>\n</PrintJob>\n";
            var payload = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            var source = Write("job.prn", Encoding.UTF8.GetBytes(header).Concat(payload).ToArray());
            var target = Path.Combine(_dir, "job-received.prn");

            using (var link = new Link(target))
            {
                link.Send(source);

                // The target was sized for the whole file; the payload is written from its start.
                Assert.Equal(payload, File.ReadAllBytes(target).Take(payload.Length).ToArray());
            }
        }

        [Fact]
        public void AMissingSourceFileFailsTheUploadAndRemovesThePartialFile()
        {
            var source = Write("gone.bin", new byte[100]);
            var target = Path.Combine(_dir, "gone-received.bin");

            using (var link = new Link(target))
            {
                var sourceInfo = new LantavoFileInfoBasic(0, source, 100, "gone.bin");
                // The source is deleted after its 100-byte info is taken, so the upload fails when
                // the file is read; the test expects the receiver to be canceled and its target
                // removed.
                File.Delete(source);
                link.Sender.InitiateFileInteraction(Guid.NewGuid(), Guid.NewGuid(), LantavoInteractionCategory.JobSubmit, sourceInfo, null, null);
                Assert.True(link.Finished.Wait(TimeSpan.FromSeconds(10)));

                // The read failure reaches FileTransferEnded as a FileNotFoundException.
                Assert.IsType<FileNotFoundException>(link.Ended.Exception);
                Assert.True(link.ReceiverCanceled);
                Assert.False(File.Exists(target));
            }
        }

        [Fact]
        public void AFailedOpenLeavesNoUploadBehindSoTheSameInteractionCanStartAgain()
        {
            // The "later" folder does not exist yet, so the first open fails.
            var target = Path.Combine(_dir, "later", "target.bin");
            var interactionId = Guid.NewGuid();

            using (var receiver = new LantavoFileReceiverWorker(new LantavoFileSystemFactory()))
            {
                // The failed open throws LantavoFileUploadException, and the retry with the same
                // interaction id below depends on nothing being left registered for it.
                Assert.Throws<LantavoFileUploadException>(() => receiver.HandleInitiateSaveFile(interactionId, null, target, 3, null));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // With the folder present, the same interaction id opens, takes one 3-byte package
                // and ends.
                receiver.HandleInitiateSaveFile(interactionId, null, target, 3, null);
                receiver.HandleSaveFilePackage(interactionId, new byte[] { 1, 2, 3 });
                receiver.HandleEndSaveFile(interactionId);
            }

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(target));
        }

        [Fact]
        public void CanceledUploadRemovesThePartialFile()
        {
            var source = Write("big.bin", new byte[4096]);
            var target = Path.Combine(_dir, "big-received.bin");
            var factory = new LantavoFileSystemFactory();
            var interactionId = Guid.NewGuid();
            var ended = new ManualResetEventSlim();
            LantavoFileTransferEndedEventArgs endedArgs = null;
            var receiverCanceled = (bool?)null;
            var packages = 0;
            // Declared before the proxy so the package callback can reach the sender once it is
            // assigned below.
            LantavoFileSenderWorker sender = null;

            using (var receiver = new LantavoFileReceiverWorker(factory))
            {
                var proxy = new LantavoFileReceiverProxy(
                    (a, b, c, d, e, f) => { },
                    (receiverId, id, customId) => receiver.HandleBeginSaveFile(id),
                    (receiverId, id, customId) => receiver.HandleEndSaveFile(id),
                    (receiverId, id, customId) => receiver.HandleCancelSaveFile(id),
                    (receiverId, id, customId, package) =>
                    {
                        receiver.HandleSaveFilePackage(id, package);
                        // The sender is canceled from inside the second package's callback, and
                        // the test expects no third package to arrive.
                        if (++packages == 2)
                        {
                            sender.CancelCurrentUpload();
                        }
                    });
                sender = new LantavoFileSenderWorker(factory, proxy, 64);
                sender.FileTransferEnded += (s, e) => { endedArgs = e; ended.Set(); };
                // The receiver is opened directly because the proxy's initiate call does nothing
                // here; its callback records the cancel.
                receiver.HandleInitiateSaveFile(interactionId, null, target, 4096, canceled => receiverCanceled = canceled);

                sender.AppendFile(Guid.Empty, interactionId, null, new LantavoFileInfoBasic(source));
                // AppendFile queues the file under the interaction id opened above, and
                // StartUploading begins sending it.
                sender.StartUploading();

                Assert.True(ended.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(endedArgs.Canceled);
                Assert.True(receiverCanceled);
                // The cancellation removed the partial file on the receiving side.
                Assert.False(File.Exists(target));
                Assert.Equal(2, packages);
                // The sender is disposed inside the using block, before the receiver.
                sender.Dispose();
            }
        }
    }
}
