namespace Protocols.Dnp3
{
    /// <summary>
    /// Handles the outstation startup unsolicited message. This method never changes the channel
    /// state itself.
    /// </summary>
    public class Dnp3AppChannelStateUnsolStartup : Dnp3AppChannelStateBase
    {
        #region Constructors
        protected static Dnp3AppChannelStateUnsolStartup instance;
        public Dnp3AppChannelStateUnsolStartup() : base() { }
        /// <summary>
        /// Declared with new, so callers must name this class to get this state's singleton rather
        /// than the base one.
        /// </summary>
        internal static new Dnp3AppChannelStateUnsolStartup Instance
        {
            get
            {
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateUnsolStartup();
                    }

                    return instance;
                }
            }
        }
        #endregion

        public override void OnUnsolResponse(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, BaseData.VelroNex startTime, BaseData.VelroNex endTime, object context)
        {
            //The Outstation Startup Unsolicited Message is an empty- should have no object body to it
            if (apdu.ApplicationObjects.Count == 0)
            {
                channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
            }
            //but some implementations send back objects portraying a state of all variables...
            else
            {
                // A startup message that carries objects goes through RaiseFinalResponse instead
                // of DoFinalResponse.
                channel.RaiseFinalResponse(apdu, transport, startTime, endTime, context);
            }
        }
    }
}
