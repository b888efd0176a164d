using System.Threading;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Holds a SemaphoreSlim (callers use Semaphore.Wait/Release).
    /// </summary>
    public sealed class LantavoSemaphore
    {
        public LantavoSemaphore(int initialCount, int maxCount)
        {
            Semaphore = new SemaphoreSlim(initialCount, maxCount);
        }

        public SemaphoreSlim Semaphore { get; }
    }

}
