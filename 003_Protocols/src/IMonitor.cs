using System;
using BaseData;

namespace Protocols
{
    /// <summary>
    /// The IMonitor interface is the base interface to
    /// all classes. 
    /// </summary>
    public interface IMonitor
    {
        /// <summary>
        /// Used to assgn or retrive a reference to the PortMonitor that
        /// this protcol is attached to.
        /// </summary>
        PortMonitor PortMonitor { get; set; }

        /// <summary>
        /// Used to start the monitoring process. The call to this function occurs from
        /// the monitor class (like a port or network monitor)
        /// </summary>
        void StartMonitor();

        /// <summary>
        /// Used to stop the monitoring process. The call to this function occurs from
        /// the monitor class (like a port or network monitor)
        /// </summary>
        void StopMonitor();

        /// <summary>
        /// Used to create the base protocol message object
        /// </summary>
        /// <param name="information">is a struct of information specific to the protocol</param>
        /// <returns>A Protocol Message Object (PMO)</returns>
        TSMessage CreateMessage(object information);

        /// <summary>
        /// Used to modify the message object after completing the conversation messages.
        /// </summary>
        /// <param name="information">is a struct of information specific to the protocol</param>
        /// <param name="startTime">is the message start time</param>
        /// <param name="endTime">is the message end time</param>
        /// <param name="message">is the protocol message object</param>
        void ModifyMessage(object information, VelroNex startTime, VelroNex endTime, TSMessage message);
    }
}
