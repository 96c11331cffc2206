/*
 * Holds the configuration the IEC data links read on every send and receive: the base class has
 * station role, monitor and balanced modes, the DIR bit, response timeout and retry limit, and the
 * 101 subclass adds the link address, its byte count and the poll interval. The constructors chain
 * so that later ones overwrite what the default constructor set.
 */
using System;

namespace Protocols.Iec
{
    public class IecDataLinkOptions
    {
        public StationType StationType { get; set; }
        public Boolean Monitor { get; set; }
        public Boolean Balanced { get; set; }
        public Boolean Direction { get; set; }
        public Boolean AllowNackResponse { get; set; }
        public Boolean AllowNotImplementedResponse { get; set; }
        public Boolean RequestDLConfirms { get; set; }       
        public Int64 ResponseTimeout { get; set; }
        /// <summary>
        /// Left at 0 by the default constructor, so with defaults the first timeout in a counted
        /// state already reaches the limit.
        /// </summary>
        public Int32 MaxRetries { get; set; }

        /// <summary>
        /// Defaults are a balanced primary with Direction true and ResponseTimeout 2000; allow
        /// flags stay false.
        /// </summary>
        public IecDataLinkOptions()
        {
            StationType = StationType.Primary;
            Balanced = true;
            // StationType was set to Primary on the line above, so Direction is always true here.
            Direction = StationType == StationType.Primary;
            ResponseTimeout = 2000;
        }

        /// <summary>
        /// Runs this() first, then overwrites the five given values; the allow flags and MaxRetries
        /// keep their defaults.
        /// </summary>
        public IecDataLinkOptions(StationType stationType, Boolean monitor,
            Boolean balanced, Boolean direction, Int64 responseTimeout)
            : this()
        {
            StationType = stationType;
            Monitor = monitor;
            Balanced = balanced;
            Direction = direction;
            ResponseTimeout = responseTimeout;
        }

        public IecDataLinkOptions(StationType stationType, Boolean monitor,
            Boolean balanced, Boolean direction, Int64 responseTimeout,
            Boolean allowNackResponse, Boolean allowNotImplementedResponse,
            Boolean requestDLConfirms, Int32 maxRetries)
            : this(stationType, monitor, balanced, direction, responseTimeout)
        {
            AllowNackResponse = allowNackResponse;
            AllowNotImplementedResponse = allowNotImplementedResponse;
            RequestDLConfirms = requestDLConfirms;
            MaxRetries = maxRetries;
        }
    }

    public class Iec101DataLinkOptions : IecDataLinkOptions
    {
        /// <summary>
        /// Own link address; being UInt16, at most two of its bytes reach a frame.
        /// </summary>
        public UInt16 Address { get; set; }
        public Int32 AddressSize { get; set; }
        /// <summary>
        /// Class 2 poll period in milliseconds for an unbalanced primary; 0, the default, or less
        /// disables polling.
        /// </summary>
        public Int32 PollInterval { get; set; }
        
        public Iec101DataLinkOptions()
        {
            // Two address bytes by default, which makes 0xFFFF the broadcast address.
            AddressSize = 2;
        }

        public Iec101DataLinkOptions(StationType stationType, Boolean monitor, 
            Boolean balanced, Boolean direction, Int64 requestTimeout,
            Boolean allowNackResponse, Boolean allowNotImplementedResponse, 
            Boolean requestDLConfirms, Int32 maxRetries, Int32 pollInterval, 
            UInt16 address, Int32 addressSize) 
            : base(stationType, monitor, balanced, direction, requestTimeout,
                   allowNackResponse, allowNotImplementedResponse,
                   requestDLConfirms, maxRetries)
        {
            // Overrides the Direction the base constructor stored: kept for a primary, inverted
            // for a secondary, so direction true with StationType.Secondary is stored as false.
            Direction = StationType == StationType.Primary ? direction : !direction;
            PollInterval = pollInterval;
            Address = address;
            AddressSize = addressSize;
        }
    }
}
