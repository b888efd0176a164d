/*
 * Holds only the callback reporting a test e-mail's SMTP result code.
 */
using System;

namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackSetting { void ServiceCallbackReportTestEmailResult(Guid interactionId, Int32 smtpResult); }
}
