/*
 * Change handling contract: register a change with an execution helper, unregister it with a
 * success flag, and process changes with DoWork.
 */
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoChangesManagerBase<T>
    {
        void Register(T change, LantavoTaskExecutionHelper executionHelper);
        bool Unregister(T change);
        void DoWork(T changes);
    }
}
