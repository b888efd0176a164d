/*
 * Checks that the standard service callback forwards each server callback to the handler
 * registered for its area. InitializeServiceCallbackHandlers takes twelve handlers by position.
 * Here only the fifth (changes) and the eleventh (power management) are given, and all the others
 * are null. A notice is checked through a wait handle, while a call with a return value is
 * compared directly. A call whose handler is null throws NotImplementedException, naming the
 * interface and the method.
 */
using System;
using System.Threading;
using De.Lantavo.Common;
using Xunit;

namespace Lantavo.Tests.Contract
{
    public sealed class LantavoServiceCallbackRoutingTests
    {
        private sealed class ChangesHandler : ILantavoServiceCallbackChanges
        {
            /// <summary>
            /// Set when the notice arrives, so the test can wait for it instead of assuming it is
            /// delivered on the calling thread.
            /// </summary>
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
            public LantavoChanges Changes;

            public void ServiceInformChanges(LantavoChanges changes)
            {
                Changes = changes;
                Received.Set();
            }
        }

        private sealed class PowerHandler : ILantavoServiceCallbackPowerManagement
        {
            /// <summary>
            /// A fixed value that the test expects the callback to hand back unchanged.
            /// </summary>
            public DateTime LastActivity = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);

            public DateTime ServiceCallbackRequestLastActivityDateTime() => LastActivity;

            public void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState) { }
        }

        private static LantavoStandardServiceCallback CreateCallback(ChangesHandler changes, PowerHandler power)
        {
            var callback = new LantavoStandardServiceCallback();
            callback.InitializeServiceCallbackHandlers(null, null, null, null, changes, null, null, null, null, null, power, null);
            return callback;
        }

        [Fact]
        public void ServerCallbacksReachTheHandlerOfTheirArea()
        {
            var changes = new ChangesHandler();
            var power = new PowerHandler();
            ILantavoServiceCallback callback = CreateCallback(changes, power);

            callback.ServiceInformChanges(LantavoChanges.MediaTags);

            // The five-second bound makes a lost notice fail the test instead of hanging it.
            Assert.True(changes.Received.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal(LantavoChanges.MediaTags, changes.Changes);
            // A callback that answers the server runs synchronously and hands the answer back.
            Assert.Equal(power.LastActivity, callback.ServiceCallbackRequestLastActivityDateTime());
        }

        [Fact]
        public void CallbackWithoutHandlerFailsWithItsMessage()
        {
            ILantavoServiceCallback callback = CreateCallback(new ChangesHandler(), new PowerHandler());

            // The file-transfer handler was passed as null, so this call has no handler to reach.
            var exception = Assert.Throws<NotImplementedException>(() => callback.ServiceCallbackSaveFilePackage(Guid.NewGuid(), null, new byte[] { 1 }));

            Assert.Equal("Handler for ILantavoServiceCallbackFileTransfer is null when calling ServiceCallbackSaveFilePackage.", exception.Message);
        }
    }
}
