/*
 * Holds DNP3 data link settings on top of the IEC options: destination and source addresses and a
 * flag for self-addressed responses. The default constructor makes a balanced primary station, and
 * both constructors derive Direction from the station type, so it is true only for a primary
 * station.
 */
using Protocols.Iec;

namespace Protocols.Dnp3
{
    public class Dnp3DataLinkOptions : IecDataLinkOptions
    {
        public ushort DestinationAddress { get; set; }
        public ushort SourceAddress { get; set; }
        public bool AllowSelfAddressResponse { get; set; }

        public Dnp3DataLinkOptions()
        {
            StationType = StationType.Primary;
            Balanced = true;
            // Evaluated after StationType is assigned, so Direction is always true for the default
            // options.
            Direction = StationType == StationType.Primary;
        }

        public Dnp3DataLinkOptions(Protocols.Iec.StationType stationType, bool monitor, long responseTimeout, bool allowNackResponse,
            bool allowNotImplementedResponse, bool requestDLConfirms, int maxRetries, ushort destinationAddress,
            ushort sourceAddress, bool allowSelfAddressResponse)
            : base(stationType, monitor, true, true, responseTimeout, allowNackResponse,
            allowNotImplementedResponse, requestDLConfirms, maxRetries)
        {
            // Computed from the StationType the base constructor stored, so a secondary station
            // passed in gets Direction false.
            this.Direction = this.StationType == StationType.Primary;
            DestinationAddress = destinationAddress;
            SourceAddress = sourceAddress;
            AllowSelfAddressResponse = allowSelfAddressResponse;
        }
    }
}
