using System;
using BaseData;

namespace Protocols
{
    /// <summary>
    /// The ITaskMonitor interface is used for tasks that are monitors.
    /// </summary>
    public interface ITaskMonitor : IMonitor, IPortConnect, IProtocol
    {
        #region Events
        /// <summary>
        /// Used to notify that a PortMonitor has started
        /// </summary>
        event EventHandler<EventArgs> MonitorStarted;

        /// <summary>
        /// Used to notify that a port monitor has stopped
        /// </summary>
        event EventHandler<EventArgs> MonitorStopped;
        #endregion

    }
}
