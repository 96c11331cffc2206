using BaseData;

namespace Protocols.Dnp3
{
    /// <summary>
    /// Holds a received application APDU and its timing so it can be delivered to the application
    /// later.
    /// </summary>
    public class Dnp3DeferredRead
    {
        // If a context object is provided, the application is maintaining an asynchronous context. But if the context
        // is a hashtable, the application is keeping this internal object timer related inforamtion to allow for a synchronous
        // interface interaction.
        #region Properties
        public Dnp3AppApdu Apdu { get; set; }
        public TransportDnp3 Transport { get; set; }
        public VelroNex StartTime { get; set; }
        public VelroNex EndTime { get; set; }
        public object Context { get; set; }
        #endregion

        #region Constructors
        public Dnp3DeferredRead(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            Apdu = apdu;
            Transport = transport;
            StartTime = startTime;
            EndTime = endTime;
            Context = context;
        }
        #endregion
    }
}
