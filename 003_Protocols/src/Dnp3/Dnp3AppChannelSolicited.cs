/*
 * Runs the solicited side of a DNP3 application channel as a state machine. Each public entry
 * point and most overridden event handlers forward the call to the current State object and pass
 * this channel along, so the state can act on it. Public calls hold the base class Lock while
 * doing so. The overridden send and receive handlers drop any APDU whose ApplicationControl.Uns
 * flag is set. Reset returns the channel to the idle state and restores its Sequence to the value
 * given at construction.
 */
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3
{
    public class Dnp3AppChannelSolicited : Dnp3AppChannel
    {
        /// <summary>
        /// The constructor stores this value but does not assign Sequence; only Reset copies it
        /// into Sequence.
        /// </summary>
        private int InitialSequence
        {
            get;
            set;
        }

        public Dnp3AppChannelSolicited(int initialSequence, Dnp3ApplicationOptions appOptions,
            Dnp3ApplicationParameters appParameters)
            : base(appOptions, appParameters)
        {
            InitialSequence = initialSequence;

            // A new channel begins in the same idle state that Reset restores.
            State = Dnp3AppChannelStateIdle.Instance;
        }

        public void SendBroadcast(ushort address, DLFunction dlFunction,
            Dnp3AppApdu apdu, int numRetries, object context)
        {
            // Holding Lock keeps another locked caller from swapping State while this call runs.
            lock (Lock)
            {
                State.SendBroadcast(this, apdu, address, dlFunction, numRetries, context);
            }
        }

        public void OnResponse(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            lock (Lock)
            {
                State.OnResponse(this, apdu, transport, startTime, endTime, context);
            }
        }

        public void OnRequest(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            lock (Lock)
            {
                State.OnRequest(this, apdu, transport, startTime, endTime, context);
            }
        }

        public void OnIdle()
        {
            lock (Lock)
            {
                State.OnIdle(this);
            }
        }

        public override void Reset()
        {
            base.Reset();

            // base.Reset runs first, so the state and sequence assigned here are the values left
            // after a reset.
            State = Dnp3AppChannelStateIdle.Instance;
            Sequence = InitialSequence;
        }

        #region Event Handlers

        protected override void OnSendRequest(object sender, Dnp3AppApduEvent e)
        {
            // Ignored when Uns is set. Otherwise sending is handed to the current state with the
            // event's function, retry count and context.
            if (e.Apdu.ApplicationControl.Uns)
            {
                return;
            }

            State.Send(this, e.Apdu, e.DlFunction, e.NumRetries, e.Context);
        }

        protected override void OnSendResponse(object sender, Dnp3AppApduEvent e)
        {
            if (e.Apdu.ApplicationControl.Uns)
            {
                return;
            }

            State.Send(this, e.Apdu, e.DlFunction, e.NumRetries, e.Context);
        }

        protected override void OnSendComplete(object sender, Dnp3AppApduEvent e)
        {
            if (e.Apdu.ApplicationControl.Uns)
            {
                return;
            }

            State.OnSendSuccess(this, e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
        }

        protected override void OnSendFailure(object sender, Dnp3AppApduEvent e)
        {
            if (e.Apdu.ApplicationControl.Uns)
            {
                return;
            }

            State.OnSendFailure(this, e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
        }

        protected override void OnReceiveResponse(object sender, Dnp3AppApduEvent e)
        {
            if (e.Apdu.ApplicationControl.Uns)
            {
                return;
            }

            // Any non-Uns response is passed on through RaiseFinalResponse with the same
            // transport, timing and context. Fin is not examined at this point.
            RaiseFinalResponse(e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
        }

        protected override void OnReceiveFinalResponse(object sender, Dnp3AppApduEvent e)
        {
            if (e.Apdu.ApplicationControl.Uns)
            {
                return;
            }

            // Fin marks the last fragment, so a reply whose first two fragments lack Fin and whose
            // third has it takes the partial path, then partial again, then the final path.
            if (e.Apdu.ApplicationControl.Fin)
            {
                DoFinishFinalResponse(e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
            }
            else
            {
                DoFinishPartialResponse(e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
            }
        }

        protected override void OnReceiveRequest(object sender, Dnp3AppApduEvent e)
        {
            // Only complete requests are finished. A request with Uns set or Fin clear is dropped
            // before it reaches DoFinishRequest.
            if (e.Apdu.ApplicationControl.Uns || !e.Apdu.ApplicationControl.Fin)
            {
                return;
            }
            
            DoFinishRequest(e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
        }

        /// <summary>
        /// A timeout event carries no APDU, so there is no Uns check, and the current state handles
        /// it with the event's context.
        /// </summary>
        protected override void OnResponseTimeout(object sender, Dnp3AppTimeoutEvent e)
        {
            State.OnTimeout(this, e.Context);
        }

        #endregion
    }
}
