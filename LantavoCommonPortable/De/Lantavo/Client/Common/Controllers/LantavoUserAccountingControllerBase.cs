using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Base of the user accounting controller: the authentication of the logged-on user, next to the
    /// initialization state every controller has.
    /// </summary>
    public abstract class LantavoUserAccountingControllerBase : LantavoController
    {
        protected LantavoUserAccountingControllerBase(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController)
        {
        }

        /// <summary>The authentication of the logged-on user; null while nobody is logged on.</summary>
        public abstract LantavoAuthenticationContainer Authentication { get; }
    }
}
