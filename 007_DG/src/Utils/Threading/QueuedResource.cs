using System.Threading;

namespace DG.Utils.Threading
{
    /// <summary>
    /// One shared object used by one thread at a time: callers wait in LockResource until the
    /// holder calls UnLockResource.
    /// </summary>
    public class QueuedResource
    {
        private readonly object _resource;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public QueuedResource(object resource)
        {
            _resource = resource;
        }

        public void LockResource()
        {
            _lock.Wait();
        }

        public object Resource()
        {
            return _resource;
        }

        /// <summary>
        /// Frees the resource; a call when it is not held does nothing.
        /// </summary>
        public void UnLockResource()
        {
            lock (_lock)
            {
                if (_lock.CurrentCount == 0)
                    _lock.Release();
            }
        }
    }
}
