using System;
using System.Threading;
using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;
using Protocols.Communication;
/*
 * Class: Dnp3AppChannel
 * Purpose: The main purpose of the class is the apply the physical and link attributes of
 * a communication channel to that a Dnp3App application can be applied to the channel.
 * The class maintains the state and operation of the Dnp3App application.  The class provides
 * The inteface for opening and closing the channel.  This class implements the methods for sending
 * request and repsonses.  It provides the callback methods for receiving request and responses.
 */
namespace Protocols.Dnp3
{
    public abstract class Dnp3AppChannel
    {
        private Dnp3AppChannelStateBase state;


        public event EventHandler<Dnp3AppApduEvent> SendQueue;
        public event EventHandler<Dnp3AppApduEvent> SendConfirm;
        public event EventHandler<Dnp3AppApduEvent> SendSuccess;
        public event EventHandler<Dnp3AppApduEvent> SendFailure;
        public event EventHandler<Dnp3AppTimeoutEvent> ResponseTimeout;
        public event EventHandler<Dnp3AppApduEvent> PartialResponse;
        public event EventHandler<Dnp3AppApduEvent> FinalResponse;
        public event EventHandler<Dnp3AppApduEvent> ConfirmResponse;
        public event EventHandler<Dnp3AppApduEvent> Request;

        public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;


        /*
         * Method: OnSendResponse
         * Purpose: The OnSendResponse method is called by the Dnp3AppSa.SendResponse event
         * handler.  It is meant to be overridden by derived classes.  The derived class
         * implementation can execute preprocessing steps before calling SendResponse.
         * Preprocessing includes executing the secure authentication procedures.
         */
        protected abstract void OnSendResponse(object sender, Dnp3AppApduEvent e);

        /*
         * Method: OnSendRequest
         * Purpose: The OnSendRequest method is called by the Dnp3AppSa.SendRequest event
         * handler.  It is meant to be overridden by derived classes.  The derived class
         * implementation can execute preprocessing steps before calling SendRequest.
         * Preprocessing includes executing the secure authentication procedures.
         */
        protected abstract void OnSendRequest(object sender, Dnp3AppApduEvent e);

        /*
         * Method: OnSendComplete
         * Purpose: The OnSendComplete method is called by the Dnp3AppSa.SendComplete event
         * handler.  It is meant to be overridden by derived classes.  The derived class
         * implementation can execute preprocessing steps before calling SendComplete.
         * Preprocessing includes executing the secure authentication procedures.
         */
        protected abstract void OnSendComplete(object sender, Dnp3AppApduEvent e);

        /*
         * Method: OnSendFailure
         * Purpose: The OnSendFailure method is called by the Dnp3AppSa.SendFailure event
         * handler.  It is meant to be overridden by derived classes.  The derived class
         * implementation can execute preprocessing steps before calling SendFailure.
         * Preprocessing includes executing the secure authentication procedures.
         */
        protected abstract void OnSendFailure(object sender, Dnp3AppApduEvent e);

        /*
         * Method: OnReceiveResponse
         * Purpose: The OnReceiveResponse method is called by the Dnp3AppSa.ReceiveResponse event
         * handler.  It is meant to be overridden by derived classes.  The derived class
         * implementation can execute preprocessing steps before calling ReceiveResponse.
         * Preprocessing includes executing the secure authentication procedures.
         */
        protected abstract void OnReceiveResponse(object sender, Dnp3AppApduEvent e);

        /*
         * Method: OnReceiveFinalResponse
         * Purpose: The OnReceiveFinalResponse method is called by the Dnp3AppSa.ReceiveFinalResponse event
         * handler.  It is meant to be overridden by derived classes.  The derived class
         * implementation can execute preprocessing steps before calling ReceiveFinalResponse.
         * Preprocessing includes executing the secure authentication procedures.
         */
        protected abstract void OnReceiveFinalResponse(object sender, Dnp3AppApduEvent e);

        /*
         * Method: OnReceiveRequest
         * Purpose: The OnReceiveRequest method is called by the Dnp3AppSa.ReceiveRequest event
         * handler.  It is meant to be overridden by derived classes.  The derived class
         * implementation can execute preprocessing steps before calling ReceiveRequest.
         * Preprocessing includes executing the secure authentication procedures.
         */
        protected abstract void OnReceiveRequest(object sender, Dnp3AppApduEvent e);

        /*
         * Method: OnResponseTimeout
         * Purpose: The OnResponseTimeout method is called by the Dnp3AppSa.ResponseTimeout event
         * handler.  It is meant to be overridden by derived classes.  The derived class
         * implementation can execute preprocessing steps before calling ResponseTimeout.
         * For example, some devices may choose to re-transmit the request and re-establish a 
         * response timer.
         */
        protected abstract void OnResponseTimeout(object sender, Dnp3AppTimeoutEvent e);

        protected object Lock { get;set; }

        /*
         * Method: Reset
         * Purpose: The Reset method resets the application to its intial conditions.
         * This method is used to reset the application when it enters an abnormal 
         * condition.  Since the Dnp3App provides serial stream processing, this method
         * provides a mechanism to re-initialize the object before processing the following
         * octet stream.
         */
        public virtual void Reset()
        {
            if (Dnp3AppSa != null)
            {
                Dnp3AppSa.Reset();
            }
            // The timer is cancelled and the sequence is set to 0 so the next exchange starts at
            // sequence 0.
            CancelTimer();
            Sequence = 0;
        }

        /*
         * Method: Close
         * Purpose: The Close method follows the same behaviors as the Reset method
         * instead of resetting the object to its initial state.  It closes the object to 
         * further serial stream processing.
         */
        public virtual void Close() 
        {
            if (Dnp3AppSa != null)
            {
                Dnp3AppSa.Close();
            }
            CancelTimer();
            Sequence = 0;
        }
        
        /*
         * Method: IsIdle
         * Purpose: The Idle method indicates whether the application is ready to 
         * handle a send request or not.  For stream processing, this value only 
         * equals to true when the application is in the idle state.  A false value 
         * indicates the application is in the proccess of sending or receiving a
         * an APDU.
         */
        public virtual bool IsIdle()
        {
            // Reference equality is used because the states are singleton instances.
            return (State == Dnp3AppChannelStateIdle.Instance);
        }

        /*
         * Method: Send
         * Purpose: The Send method is used by the application to initiate the send
         * request.  State information is preserved so the object can restart the 
         * request in retries are needed or it can be cancelled.
         */
        public void Send(DLFunction dlFunction, Dnp3AppApdu apdu, int numRetries, object context)
        {
            // Send serialises with the transport callbacks and the timer on the same Lock.
            lock (Lock)
            {
                // If using Dnp3Sa
                if (Dnp3AppSa != null)
                {
                    Dnp3AppSa.Send(dlFunction, apdu, numRetries, context);
                }
                else
                {
                    // SendEvent is recorded before the state transition so that Retry can resend
                    // exactly this request. It is only recorded on the path without SA.
                    SendEvent = new Dnp3AppApduEvent(apdu, dlFunction, numRetries, context);
                    State.Send(this, apdu, dlFunction, numRetries, context);
                }
            }
        }
        
        /*
         * Method: SendState
         * Purpose: The SendState method is used as part of the resend capability
         * of the object to reset the device communications when an error occurs.
         * It initializes the state to that of the initiating send request for the
         * Dnp3App object.
         */
        public void SendState(DLFunction dlFunction, Dnp3AppApdu apdu, int numRetries, object context)
        {
            State.SendState(this, apdu, dlFunction, numRetries, context); 
        }

        /*
         * Method: OnSendSuccess
         * Purpose: The OnSendSuccess method is the callback method called when the 
         * Dnp3App transport layer has successfully sent the APDU.  The purpose of the 
         * event is to inform the send request portion of the object.  The application 
         * would use this method to utilize flow control between the application and
         * and transport layer.  The method uses information from the current state of
         * the application to determine its actions.  If no resend is active and the
         * Dnp3AppSa is present, the Dnp3AppSa handles the event, otherwise the state
         * method for normal send and receive is called.
         */
        public void OnSendSuccess(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            lock (Lock)
            {
                // OnResendSuccess is always evaluated first. Only when it returns false and SA is
                // present does SA get the event. In every other case, including when a resend is
                // active, the state machine handles it.
                if (!State.OnResendSuccess(this, apdu, transport, startTime, endTime, context) && Dnp3AppSa != null)
                {
                    Dnp3AppSa.OnSendSuccess(apdu, transport, startTime, endTime, context);
                }
                else
                {
                    State.OnSendSuccess(this, apdu, transport, startTime, endTime, context);
                }
            }
        }

        /*
         * Method: OnSendFailure
         * Purpose: The OnSendFailure method is the callback method called when the 
         * Dnp3App transport layer has failed to send an APDU.  The purpose of the 
         * event is to inform the send request portion of the object.  The application 
         * would use this method to utilize flow control between the application and
         * and transport layer.  It forwards the event to the state machine logic
         * implemented in the Dnp3AppChannelStateBase class which handles event
         * that result in a change to the state of the Dnp3App objects.  This architecture
        * greatly simplifies the design and implementation of the application.
        */
        public void OnSendFailure(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            lock (Lock)
            {
                // This uses the same routing as OnSendSuccess. A resend in progress always takes
                // priority over SA handling.
                if (!State.OnResendFailure(this, apdu, transport, startTime, endTime, context) && Dnp3AppSa != null)
                {
                    Dnp3AppSa.OnSendFailure(apdu, transport, startTime, endTime, context);
                }
                else
                {
                    State.OnSendFailure(this, apdu, transport, startTime, endTime, context);
                }
            }
        }

        /*
         * Method: OnConfirm
         * Purpose: The OnConfirm method is the callback method called when the 
         * Dnp3App transport layer has transmitted a response message.  The purpose of the 
         * event is to inform the receive portion of the application object that a confirm 
         * needs to be sent.  It forwards the event to the state machine logic
         * implemented in the Dnp3AppChannelStateBase class which handles event
         * that result in a change to the state of the Dnp3App objects.  This architecture
         * greatly simplifies the design and implementation of the application.
         */
        public void OnConfirm(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            State.OnConfirm(this, apdu, transport, startTime, endTime, context);
        }

        public int Sequence { get; set; }

        public int NumberRetries { get; set; }
        
        /*
         * Method: IncrementSequence
         * Purpose: The IncrementSequence method updates the Sequence attribute to
         * the next value in the sequence.  The application layer uses a 4 bit sequence
         * field with values 0 to 15.  Once the sequence field exceeds the value 15
         * the sequence returns to 0.
         */
        public int IncrementSequence()
        {
            Sequence = NextSequence(Sequence);
            return Sequence;
        }

        public int NextSequence(int sequence)
        {
            // Adds one and wraps within the 4-bit range. For example, 14 gives 15 and 15 gives 0.
            // This assumes the input is already between 0 and 15.
            return ++sequence % 16;
        }

        // Application layer secure authentication control properties
        public Dnp3ApplicationOptions AppOptions { get; set; }

        public Dnp3ApplicationParameters AppParameters { get; set; }

        public Dnp3AppChannelStateBase State
        {
            get { return state; }
            set { state = value; }
        }

        public Dnp3AppApdu AcceptedApdu { get; set; }

        public Dnp3AppApdu ResponseApdu { get; set; }
        
        private Dnp3AppApduEvent SendEvent { get; set; }

        private ProtocolTimerElement Timer { get; set; }

        private IDnp3AppSA dnp3AppSa;
        public IDnp3AppSA Dnp3AppSa
        {
            get
            {
                return dnp3AppSa;
            }
            set
            {
                // Handlers are attached on every assignment but never detached. Assigning the same
                // instance again subscribes it a second time, so every SA event would then be
                // handled twice.
                dnp3AppSa = value;

                if (Dnp3AppSa != null)
                {
                    Dnp3AppSa.SendRequest += new EventHandler<Dnp3AppApduEvent>(Dnp3AppSa_SendRequest);
                    Dnp3AppSa.SendResponse += new EventHandler<Dnp3AppApduEvent>(Dnp3AppSa_SendResponse);
                    Dnp3AppSa.SendComplete += new EventHandler<Dnp3AppApduEvent>(Dnp3AppSa_SendComplete);
                    Dnp3AppSa.SendFailure += new EventHandler<Dnp3AppApduEvent>(Dnp3AppSa_SendFailure);
                    Dnp3AppSa.ReceiveResponse += new EventHandler<Dnp3AppApduEvent>(Dnp3AppSa_ReceiveResponse);
                    Dnp3AppSa.ReceiveFinalResponse += new EventHandler<Dnp3AppApduEvent>(Dnp3AppSa_ReceiveFinalResponse);
                    Dnp3AppSa.ReceiveRequest += new EventHandler<Dnp3AppApduEvent>(Dnp3AppSa_ReceiveRequest);
                    Dnp3AppSa.ResponseTimeout += new EventHandler<Dnp3AppTimeoutEvent>(Dnp3AppSa_ResponseTimeout);
                    Dnp3AppSa.StatisticsAdjust += new EventHandler<ProtocolStatisticsNotification>(Dnp3AppSa_StatisticsAdjust);
                }
            }
        }

        /*
         * Method: Retry
         * Purpose: The Retry method is used to reset the State of the object for a
         * SendConfirm.  This method forwards a SendConfirm to the application.  Its implementation 
         * resets the state object.  It shouldn't be used for sending request or responses because 
         * the response action of the protocol is followed when a SendConfirm is received.
         */
        public bool Retry(Dnp3AppChannelStateBase state)
        {
            // The retry budget is decremented before each resend. When it reaches 0, false is
            // returned and the caller must treat the send as failed.
            if (NumberRetries > 0)
            {
                NumberRetries--;
                State = state;
                // This resends the APDU captured by the last Send call without SA. It requires
                // that Send was called first, because SendEvent is null until then.
                QueueSend(SendEvent.Apdu, SendEvent.DlFunction, SendEvent.Context);

                return true;
            }
            return false;
        }

        private void Dnp3AppSa_SendResponse(object sender, Dnp3AppApduEvent e)
        {
            OnSendResponse(sender, e);
        }

        private void Dnp3AppSa_SendRequest(object sender, Dnp3AppApduEvent e)
        {
            OnSendRequest(sender, e);
        }
        
        private void Dnp3AppSa_SendComplete(object sender, Dnp3AppApduEvent e)
        {
            OnSendComplete(sender, e);
        }

        private void Dnp3AppSa_SendFailure(object sender, Dnp3AppApduEvent e)
        {
            OnSendFailure(sender, e);
        }

        private void Dnp3AppSa_ReceiveResponse(object sender, Dnp3AppApduEvent e)
        {
            OnReceiveResponse(sender, e);
        }

        private void Dnp3AppSa_ReceiveFinalResponse(object sender, Dnp3AppApduEvent e)
        {
            OnReceiveFinalResponse(sender, e);
        }

        private void Dnp3AppSa_ReceiveRequest(object sender, Dnp3AppApduEvent e)
        {
            OnReceiveRequest(sender, e);
        }

        private void Dnp3AppSa_ResponseTimeout(object sender, Dnp3AppTimeoutEvent e)
        {
            // The timeout from SA is handled under Lock, which matches Timer_Elapsed, so overrides
            // may call Do* methods that exit and re-enter the lock.
            lock (Lock)
            {
                OnResponseTimeout(sender, e);
            }
        }

        private void Dnp3AppSa_StatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        {
            this.RaiseStatisticsAdjust(this, e);
        }

        private void Timer_Elapsed(object sender, EventArgs e)
        {
            // The timer callback takes Lock because state handlers such as DoTimeout expect to own
            // it.
            lock (Lock)
            {
                State.OnTimeout(this, Timer.Context);
            }
        }

        public Dnp3AppChannel(Dnp3ApplicationOptions appOptions, Dnp3ApplicationParameters appParameters)
        {
            AppOptions = appOptions;
            AppParameters = appParameters;
            AcceptedApdu = new Dnp3AppApdu();
            ResponseApdu = new Dnp3AppApdu();
            Timer = new ProtocolTimerElement();
            // The handler is attached before Lock is created and before Reset is called. A timer
            // that elapsed this early would lock on a null object, but Reset stops the timer.
            Timer.Elapsed += new EventHandler(Timer_Elapsed);
            // Lock must be created before any public method runs, because Send and the callbacks
            // lock on it.
            Lock = new object();
            // Reset runs CancelTimer, which needs Timer to exist, and sets Sequence to 0.
            // Dnp3AppSa is still null here, so only the channel itself is reset.
            Reset();
        }

        /*
         * Method: QueueSend
         * Purpose: The QueueSend method raises the SendQueue.
         */
        public void QueueSend(Dnp3AppApdu apdu, DLFunction dlFunction, object context)
        {
            RaiseSendQueue(apdu, dlFunction, context);
        }

        /*
        * Method: QueueSendBroadcast
        * Purpose: The QueueSendBroadcast method raises the SendQueue.  Adds a broadcast address.
        */
        public void QueueSendBroadcast(Dnp3AppApdu apdu, ushort address, DLFunction dlFunction, object context)
        {
            RaiseSendQueue(apdu, address, dlFunction, context);
        }

        /*
         * Method: DoSendSuccess
         * Purpose: The DoSendSuccess method wraps a critcal section around the RaiseSendSuccess call
         * so that both the master and outstation respond to the transport layer in a safe manner.
         */
        public virtual void DoSendSuccess(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            switch (apdu.ApplicationFunction)
            {
                case APFunction.Response:
                case APFunction.Unsolicited:
                    // Responses and unsolicited responses are stored in ResponseApdu before the
                    // lock is released, so the stored value is already current when handlers run.
                    ResponseApdu = apdu;
                    break;
            }

            // Callers must already hold Lock, because Monitor.Exit throws
            // SynchronizationLockException when the calling thread does not own it. The lock is
            // released around the event so that a handler can call back into Send or other locked
            // methods from another thread without a deadlock. It is re-entered before returning so
            // the caller's enclosing lock block can exit normally.
            Monitor.Exit(Lock);
            RaiseSendSuccess(apdu, transport, startTime, endTime, context);
            Monitor.Enter(Lock);
        }

        /*
         * Method: DoSendFailure
         * Purpose: The DoSendFailure method wraps a critcal section around the RaiseSendFailure call
         * so that both the master and outstation respond to the transport layer in a safe manner.
         */
        public virtual void DoSendFailure(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            // The response timer is stopped while the lock is still held, so Timer_Elapsed cannot
            // report a timeout for a send that has already failed.
            CancelTimer();
            
            // The lock is released for the same reason as in DoSendSuccess, so this method must
            // also be called with Lock held.
            Monitor.Exit(Lock);
            RaiseSendFailure(transport, apdu, startTime, endTime, context);
            Monitor.Enter(Lock);
        }

        /*
         * Method: DoTimeout
         * Purpose: The DoTimeout method wraps a critcal section around the RaiseResponseTimout call
         * so that both the master and outstation respond to the transport layer in a safe manner.
         */
        public virtual void DoTimeout(object context)
        {
            // Cancelling first prevents a second timeout from being queued while the event is
            // raised outside the lock.
            CancelTimer();
            
            // The caller must hold Lock, as it does when this is reached through Timer_Elapsed and
            // State.OnTimeout.
            Monitor.Exit(Lock);
            RaiseResponseTimout(context);
            Monitor.Enter(Lock);
        }

        /*
         * Method: DoPartialResponse
         * Purpose: The DoPartialResponse method raises the PartialResponse event if 
         * the Dnp3AppSa isn't processing the apdu.
         */
        public void DoPartialResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            // Let AppSa process for SA
            if (Dnp3AppSa != null)
            {
                // With SA present, the response is passed to SA instead of the finishing step. SA
                // is expected to call DoFinishPartialResponse itself once it has finished.
                if (apdu.ApplicationControl.Uns)
                    Dnp3AppSa.OnUnsolicitedResponse(apdu, transport, startTime, endTime, context);
                else Dnp3AppSa.OnResponse(apdu, transport, startTime, endTime, context);
            }
            else DoFinishPartialResponse(apdu, transport, startTime, endTime, context);
        }

        /*
        * Method: DoFinishPartialResponse
        * Purpose: The DoFinishPartialResponse method raises the PartialResponse event when 
        * processing is finished or immediately if not SA.
        */
        protected void DoFinishPartialResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            // If request is confirmed, then send confirm
            if (apdu.ApplicationControl.Con)
            {
                // The confirm is sent before the sequence is incremented and before the event is
                // raised, so it echoes the sequence of the fragment received.
                DoSendConfirm(apdu.ApplicationControl.Uns, apdu.ApplicationControl.Sequence);
            }

            // Each accepted fragment advances the expected sequence by one, modulo 16.
            IncrementSequence();
            AcceptedApdu = (Dnp3AppApdu)apdu.Clone();
            RaisePartialResponse(apdu, transport, startTime, endTime, context);
        }

        /*
         * Method: DoFinalResponse
         * Purpose: The DoFinalResponse method wraps a critcal section around the RaiseFinalResponse
         * call so that the master responds to the transport layer in a safe manner.
         */
        public void DoFinalResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            // Let AppSa process for SA
            if (Dnp3AppSa != null)
            {
                if (apdu.ApplicationControl.Uns)
                    Dnp3AppSa.OnUnsolicitedResponse(apdu, transport, startTime, endTime, context);
                else Dnp3AppSa.OnResponse(apdu, transport, startTime, endTime, context);
            }
            else DoFinishFinalResponse(apdu, transport, startTime, endTime, context);
        }

        /*
         * Method: DoFinishFinalResponse
         * Purpose: The DoFinishFinalResponse method raises the FinalResponse event when 
         * processing is finished or immediately.
         */
        public void DoFinishFinalResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            // If request is confirmed, then send confirm
            if (apdu.ApplicationControl.Con)
            {
                DoSendConfirm(apdu.ApplicationControl.Uns, apdu.ApplicationControl.Sequence);
            }

            // The order is the same as in DoFinishPartialResponse: confirm, then increment, then
            // record a clone, then raise the event.
            IncrementSequence();
            AcceptedApdu = (Dnp3AppApdu)apdu.Clone();
            RaiseFinalResponse(apdu, transport, startTime, endTime, context);
        }

        /*
         * Method: DoConfirmResponse
         * Purpose: The DoConfirmResponse method wraps a critcal section around the RaiseConfirmResponse
         * call so that the master responds to the transport layer in a safe manner.
         */
        public void DoConfirmResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            RaiseConfirmResponse(apdu, transport, startTime, endTime, context);
        }

        /*
         * Method: DoRequest
         * Purpose: The DoRequest method wraps a critcal section around the RaiseRequest
         * call so that the outstation responds to the transport layer in a safe manner.
         */
        public void DoRequest(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            // Let AppSa process for SA
            if (Dnp3AppSa != null)
            {
                Dnp3AppSa.OnRequest(apdu, transport, startTime, endTime, context);
            }
            else DoFinishRequest(apdu, transport, startTime, endTime, context);
        }

        /*
         * Method: DoFinishRequest
         * Purpose: The DoFinishRequest method raise the Request event if the 
         * processing is finished or immediately it SA is not activated.
         */
        public void DoFinishRequest(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            // The APDU is cloned so later changes the caller makes to it do not alter
            // AcceptedApdu.
            AcceptedApdu = (Dnp3AppApdu)apdu.Clone();

            // The caller must hold Lock. The Request handler runs outside the lock so it can send
            // a response through Send.
            Monitor.Exit(Lock);
            RaiseRequest(transport, apdu, startTime, endTime, context);
            Monitor.Enter(Lock);
        }

        /*
         * Method: DoSendConfirm
         * Purpose: The DoSendConfirm method builds a confirm APDU and raises the SendConfirm
         * event, if connected, unless confirms are disabled.
         */
        public void DoSendConfirm(bool uns, int sequence)
        {
            // When DisableConfirm is set, nothing is sent, the timer is left as it is, and SA is
            // not told.
            if (!AppParameters.DisableConfirm)
            {
                var apControl = new APControl();
                apControl.Fir = true;
                apControl.Fin = true;
                apControl.Uns = uns;
                // The confirm carries the received sequence number after adjustment by
                // SequenceAdjust, which echoes the sequence of the fragment being confirmed.
                apControl.Sequence = Dnp3App.AdjustSequence(sequence, AppParameters.SequenceAdjust);
                var apdu = new Dnp3AppApdu(apControl, 0);

                // Let outstation process confirm for SA
                if (Dnp3AppSa != null)
                {
                    // When SA is present it is shown the confirm first. The confirm is still
                    // raised below, either immediately or after a delay.
                    Dnp3AppSa.SendConfirm(apdu);
                }

                // Do DelayConfirm
                if (AppParameters.DelayConfirm != 0)
                {
                    // Cancel timer and then re-start so the Delay doesn't introduce a timeout
                    bool cancelTimer = (State == Dnp3AppChannelStateWaitForFirstResponse.Instance) ||   // Master
                                       (State == Dnp3AppChannelStateWaitForFinalResponse.Instance);
                    if (cancelTimer) CancelTimer();

                    // The timer variable is declared before it is assigned so the callback can
                    // capture it and dispose of itself. It is not referenced anywhere else.
                    System.Threading.Timer timer = null;
                    timer = new System.Threading.Timer
                    (
                        ignore =>
                        {
                            // Clean up
                            timer.Dispose();
                            // DelayConfirm is cleared after it fires, so the delay applies only to
                            // the first confirm. Later confirms are sent immediately until the
                            // parameter is set again.
                            AppParameters.DelayConfirm = 0;

                            if (cancelTimer) StartTimer();
                            RaiseSendConfirm(apdu, DLFunction.ReqUserData, new AsynchState());
                        }, null, AppOptions.ResponseTimeout + AppParameters.DelayConfirm, System.Threading.Timeout.Infinite
                    );
                }
                else RaiseSendConfirm(apdu, DLFunction.ReqUserData, new AsynchState());
            }
        }

        /*
         * Method: RaisePartialResponse
         * Purpose: The RaisePartialResponse method raises the PartialResponse event, if connected.
         */
        private void RaisePartialResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            if (PartialResponse != null)
            {
                PartialResponse(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        /*
         * Method: RaiseFinalResponse
         * Purpose: The RaiseFinalResponse method raises the FinalResponse event, if connected.
         */
        public void RaiseFinalResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            // Exit lock before raising event
            if (FinalResponse != null)
            {
                // The lock is released only when a handler is attached, so a caller with no
                // subscribers never needs to hold the lock. When a handler is attached, the caller
                // must hold Lock.
                Monitor.Exit(Lock);
                FinalResponse(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
                Monitor.Enter(Lock);
            }
        }

        /*
         * Method: RaiseConfirmResponse
         * Purpose: The RaiseConfirmResponse method raises the ConfirmResponse event, if connected.
         */
        private void RaiseConfirmResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            if (ConfirmResponse != null)
            {
                ConfirmResponse(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        /*
         * Method: RaiseRequest
         * Purpose: The RaiseRequest method raises the Request event, if connected.
         */
        private void RaiseRequest(TransportDnp3 transport, Dnp3AppApdu apdu, VelroNex startTime, VelroNex endTime, object context)
        {
            if (Request != null)
            {
                Request(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        /*
        * Method: StartTimer
        * Purpose: The StartTimer method initiates the response timer in the class.
        */
        public void StartTimer()
        {
            // The response timer is started with a null context, so Timer.Context is null when
            // Timer_Elapsed runs.
            Timer.Start(AppOptions.ResponseTimeout, null);            
        }

        /*
        * Method: CancelTimer
        * Purpose: The CancelTimer method cancels the response timer in the class.
        */
        public void CancelTimer()
        {
            Timer.Stop();
        }

        /*
         * Method: RaiseSendQueue
         * Purpose: The RaiseSendQueue method raises the SendQueue event, if connected,
         * passing it an Apdu and DLFunction.
         */
        private void RaiseSendQueue(Dnp3AppApdu apdu, DLFunction dlFunction, object context)
        {
            if (SendQueue != null)
            {
                SendQueue(this, new Dnp3AppApduEvent(apdu, dlFunction, context));
            }
        }

        /*
        * Method: RaiseSendQueue 
        * Purpose: The RaiseSendQueue method raises the SendQueue event, if connected,
        * passing it an Apdu and DLFunction.  Also, allows specifying broadcast address.
        */
        private void RaiseSendQueue(Dnp3AppApdu apdu, ushort address, DLFunction dlFunction, object context)
        {
            if (SendQueue != null)
            {
                SendQueue(this, new Dnp3AppApduEvent(apdu, dlFunction, context, address));
            }
        }

        /*
         * Method: RaiseSendConfirm
         * Purpose: The RaiseSendConfirm method raises the SendConfirm event, if connected,
         * passing it an Apdu and DLFunction.
         */
        private void RaiseSendConfirm(Dnp3AppApdu apdu, DLFunction dlFunction, object context)
        {
            if (SendConfirm != null)
            {
                SendConfirm(this, new Dnp3AppApduEvent(apdu, dlFunction, context));
            }
        }

        /*
         * Method: RaiseSendSuccess
         * Purpose: The RaiseSendSuccess method raises the SendSuccess event, if connected,
         * passing it an Apdu and TransportDnp3 instance.
         */
        protected void RaiseSendSuccess(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            if (SendSuccess != null)
            {
                SendSuccess(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        /*
         * Method: RaiseSendFailure
         * Purpose: The RaiseSendFailure method raises the SendFailure event, if connected,
         * passing it an Apdu and TransportDnp3 instance.
         */
        protected void RaiseSendFailure(TransportDnp3 transport, Dnp3AppApdu apdu, VelroNex startTime, VelroNex endTime, object context)
        {
            if (SendFailure != null)
            {
                SendFailure(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        protected void RaiseResponseTimout(object context)
        {
            if (ResponseTimeout != null)
            {
                ResponseTimeout(this, new Dnp3AppTimeoutEvent(context));
            }
        }

        private void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        {
            if (this.StatisticsAdjust != null)
            {
                this.StatisticsAdjust(this, e);
            }
        }

        public void DoStatisticsAdjust(int statisticId, uint value)
        {
            this.RaiseStatisticsAdjust(this, new ProtocolStatisticsNotification(statisticId, value));
        }

        public void DoIdle()
        {
            // Let AppSa process for SA
            if (Dnp3AppSa != null)
            {
                // Without SA, idle is a no-op.
                Dnp3AppSa.OnIdle();
            }
        }
    }
}
