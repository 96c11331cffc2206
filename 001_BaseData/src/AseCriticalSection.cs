using System.Threading;

namespace BaseData
{
    /// <summary>
    /// A lock that is entered and left by separate calls, so it can be held across the calls of
    /// a caller that cannot use a lock block.
    /// </summary>
    public class AseCriticalSection
    {
        private readonly object syncObject = new object();

        public void EnterCS()
        {
            Monitor.Enter(syncObject);
        }

        public void LeaveCS()
        {
            Monitor.Exit(syncObject);
        }
    }
}
