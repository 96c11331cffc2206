namespace Protocols.Dnp3
{
    /// <summary>
    /// State for the first unsolicited response after startup. Whatever arrives is treated as final
    /// and the channel returns to idle without checking the sequence number.
    /// </summary>
    public class Dnp3AppChannelStateFirstUnsol : Dnp3AppChannelStateBase
    {
        #region Constructors
        /// <summary>
        /// Shared singleton, created on first use under the base class lock that all channel states
        /// share.
        /// </summary>
        protected static Dnp3AppChannelStateFirstUnsol instance;
        public Dnp3AppChannelStateFirstUnsol() : base() { }
        internal static new Dnp3AppChannelStateFirstUnsol Instance
        {
            get
            {
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateFirstUnsol();
                    }

                    return instance;
                }
            }
        }
        #endregion

        /// <summary>
        /// It seems, however, that some implementations (such as DNP3 Group 70) do not reserve this sequence number for startup
        /// notification and thus a check of the sequence number of the first message is not a reliable.
        /// </summary>
        public override void OnUnsolResponse(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, BaseData.VelroNex startTime, BaseData.VelroNex endTime, object context)
        {
            //In most implementations if we are receiving this message then we have no idea on the sequence number anyway...
            channel.State = Dnp3AppChannelStateIdle.Instance;
            // The state is set to idle first, so anything DoFinalResponse triggers finds the
            // channel already idle.
            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
        }
    }
}
