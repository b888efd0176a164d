/*
 * Runs handlers registered per LantavoChanges flag when the service callback reports changes, by
 * forwarding ServiceInformChanges to the base DoWork; a server shutdown callback is only traced.
 */
using System;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public sealed class LantavoChangesManager : LantavoChangesManagerBase<LantavoChanges>, ILantavoChangesManager, ILantavoChangesManagerBase<LantavoChanges>, ILantavoServiceCallbackChanges
    {
        /// <summary>
        /// Only named values other than None register; a notification runs each handler whose flag
        /// bits are all set in it.
        /// </summary>
        public LantavoChangesManager()
            : base(
                change => change != LantavoChanges.None && Enum.IsDefined(typeof(LantavoChanges), change),
                (changes, registered) => changes.HasFlag(registered))
        {
        }

        public void ServiceInformChanges(LantavoChanges changesObject)
        {
            DoWork(changesObject);
        }

        public static void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
        {
            LantavoTracer.TraceInfo("Server shutdown. Reason: {0}", reason);
        }
    }
}
