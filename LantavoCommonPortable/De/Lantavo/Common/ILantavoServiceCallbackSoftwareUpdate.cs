/*
 * Holds update verification, update trigger and shutdown trigger; the package status notice is
 * declared in the file-transfer interface.
 */
using System;

namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackSoftwareUpdate
    {
        void ServiceCallbackVerifyUpdate(Guid updateId, string pathToUpdatePackage);
        void ServiceCallbackTriggerUpdate(Guid updateId);
        void ServiceCallbackTriggerShutdown();
    }
}
