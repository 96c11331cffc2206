/*
 * Drives the DNP3 application-layer exchange of one channel through a set of stateless singleton
 * state objects: the channel keeps the current one in channel.State and calls into it for send
 * requests, transport results, received fragments and timer events. Send and SendBroadcast hand an
 * APDU to the channel's queue, and SendState stamps the sequence number and, in Idle, picks the
 * next state from the application function and its CON flag. Transport callbacks then move the
 * channel to Idle, to a wait-for-confirm state or to a wait-for-response state, starting the
 * channel timer whenever a reply is awaited. Received confirms, requests and responses are checked
 * against channel.Sequence and channel.AcceptedApdu, and results are reported back through the
 * channel's Do* methods. The states hold no per-channel data, so one instance of each can serve
 * any number of channels.
 */
namespace Protocols.Dnp3
{
    using BaseData;
    using BaseData.Iec101;
    using BaseData.Dnp;
    using System;

    // Dnp application state machine
    public class Dnp3AppChannelStateBase
	{
        /// <summary>
        /// One static lock shared by every Instance getter in all state classes, so lazy creation
        /// of any singleton is serialized on the same object.
        /// </summary>
        protected static readonly object lockObject = new object();

        public Dnp3AppChannelStateBase()
		{
		}

		/// <summary>
		/// Default for events a state does not override: sends and transport callbacks only log
		/// through RaiseInvalidState, so the event is dropped and channel.State stays as it was.
		/// </summary>
		public virtual void Send(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
			RaiseInvalidState("Send");
		}

		public virtual void SendBroadcast(Dnp3AppChannel channel, Dnp3AppApdu apdu, ushort address, DLFunction dlFunction, int numRetries, object context)
		{
			RaiseInvalidState("SendBroadcast");
		}

		public virtual void SendState(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
			RaiseInvalidState("SendState");
		}

		public virtual void OnSendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			RaiseInvalidState("OnSendSuccess");
		}

		public virtual void OnSendFailure(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			RaiseInvalidState("OnSendFailure");
		}

		/// <summary>
		/// Besides logging, the resend callbacks answer false here; of the states below, only
		/// SendCanceled answers true.
		/// </summary>
		public virtual bool OnResendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			RaiseInvalidState("OnResendSuccess");
			return false;
		}

		public virtual bool OnResendFailure(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			RaiseInvalidState("OnResendFailure");
			return false;
		}

		/// <summary>
		/// Unexpected received messages are only written to the console; they do not go through
		/// RaiseInvalidState and change no channel data.
		/// </summary>
		public virtual void OnConfirm(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected Confirm: sequence = {0} {1}", apdu.ApplicationControl.Sequence, this);
		}

		public virtual void OnResponse(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected Response {0}", this);
		}

		public virtual void OnRequest(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected Request {0}", this);
		}
	
		public virtual void OnUnsolResponse(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected Unsolicited Response {0}", this);
		}
	

		/// <summary>
		/// Timeouts are logged by default, while OnIdle does nothing unless a state overrides it.
		/// </summary>
		public virtual void OnTimeout(Dnp3AppChannel channel, object context)
		{
			RaiseInvalidState("OnTimeout");
		}

		public virtual void OnIdle(Dnp3AppChannel channel)
		{
		}

		/// <summary>
		/// Only writes the concrete state type name and the event name to the console; it does not
		/// throw, so the caller carries on after it.
		/// </summary>
		protected void RaiseInvalidState(string methodName)
		{
			Console.WriteLine("RaiseInvalidState {0} ", String.Format("State: {0}, Method {1}", this.GetType().Name, methodName));
		}

	}


	
	/// <summary>
	/// State with no exchange in progress; it takes new sends and also handles received requests
	/// and responses that are not part of an outstanding transaction.
	/// </summary>
	public class Dnp3AppChannelStateIdle : Dnp3AppChannelStateBase
	{
		protected static Dnp3AppChannelStateIdle instance = null;

		public Dnp3AppChannelStateIdle() : base() 
		{
		}

		/// <summary>
		/// Created on first use; every read takes the shared lock, not just the first one.
		/// </summary>
		internal static Dnp3AppChannelStateIdle Instance
		{
			get 
			{
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateIdle();
                    }
                    return instance;
                }
			}
		}

		public override void Send(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
            channel.QueueSend(apdu, dlFunction, context);
		}
		
		public override void SendBroadcast(Dnp3AppChannel channel, Dnp3AppApdu apdu, ushort address, DLFunction dlFunction, int numRetries, object context)
		{
            channel.QueueSendBroadcast(apdu, address, dlFunction, context);
		}
		
		/// <summary>
		/// For any function other than Confirm, writes channel.Sequence into the control field and
		/// reapplies it with SetControl so the encoded header matches; a Confirm keeps the sequence
		/// it was built with. This stamping happens before NextState, so an APDU that NextState
		/// rejects with an ArgumentException already has its control field rewritten, while State
		/// and NumberRetries stay unchanged.
		/// </summary>
		public override void SendState(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
            if (apdu.ApplicationFunction != APFunction.Confirm)
            {
                apdu.ApplicationControl.Sequence = (byte)channel.Sequence;
                apdu.SetControl(apdu.ApplicationControl);
            }
			// NextState may advance channel.Sequence, but only after the APDU was stamped above,
			// so the APDU carries the old number. Example: with Sequence 7 a DirectNA goes out as
			// 7 and the channel moves on to the next number.
			channel.State = NextState(channel, apdu.ApplicationFunction, apdu.ApplicationControl.Con);
			channel.NumberRetries = numRetries;
		}

		/// <summary>
		/// Unlike the base class, Idle answers false to resend callbacks without logging.
		/// </summary>
		public override bool OnResendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			return false;
		}

		public override bool OnResendFailure(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			return false;
		}

		/// <summary>
		/// An unsolicited fragment with the same sequence and an equal fragment to AcceptedApdu is
		/// treated as a repeat: it is confirmed again if CON is set and passed to
		/// RaiseFinalResponse. Every other case goes to DoFinalResponse, whether the sequence
		/// matches with a different fragment, equals the value NextSequence gives for the accepted
		/// sequence, or is anything else.
		/// </summary>
		public override void OnUnsolResponse(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			if (apdu.ApplicationControl.Sequence == channel.AcceptedApdu.ApplicationControl.Sequence)
			{
				if (apdu.ApplicationFragment.Equals(channel.AcceptedApdu.ApplicationFragment))
				{
					if (apdu.ApplicationControl.Con)
					{
						// The confirm echoes the received Uns flag and sequence, so it matches the
						// fragment it answers.
						channel.DoSendConfirm(apdu.ApplicationControl.Uns, apdu.ApplicationControl.Sequence);
					}
					channel.RaiseFinalResponse(apdu, transport, startTime, endTime, context);
					return;
				}
				else
				{
					channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
					return;
				}
			}
			else if (apdu.ApplicationControl.Sequence == channel.NextSequence(channel.AcceptedApdu.ApplicationControl.Sequence))
			{
				channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
				return;
			}
			else
			{
				channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
			}
		}
	
		/// <summary>
		/// A request with a new sequence is adopted as channel.Sequence and delivered. Example:
		/// Sequence 3 and a request numbered 4 leave Sequence at 4 and call DoRequest. The same
		/// sequence with a fragment equal to AcceptedApdu is a repeated request and gets the stored
		/// ResponseApdu again. The same sequence with different content is delivered without
		/// touching Sequence.
		/// </summary>
		public override void OnRequest(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			if (apdu.ApplicationControl.Sequence != channel.Sequence)
			{
				channel.Sequence = apdu.ApplicationControl.Sequence;
				channel.DoRequest(apdu, transport, startTime, endTime, context);
				return;
			}
			else if (apdu.ApplicationFragment.Equals(channel.AcceptedApdu.ApplicationFragment))
			{
				// The state is switched before queueing so that the transport results of this
				// resend reach SendCanceled rather than Idle.
				channel.State = Dnp3AppChannelStateSendCanceled.Instance;
				channel.QueueSend(channel.ResponseApdu, DLFunction.ReqUserData, null);
				return;
			}
			else
			{
				channel.DoRequest(apdu, transport, startTime, endTime, context);
			}
		}

		/// <summary>
		/// In Idle every response is passed on as final, with no FIR, FIN or sequence check.
		/// </summary>
		public override void OnResponse(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
		}

		/// <summary>
		/// A timer firing in Idle is ignored without a log line.
		/// </summary>
		public override void OnTimeout(Dnp3AppChannel channel, object context)
		{
		}

		/// <summary>
		/// Only Idle forwards idle notifications to the channel.
		/// </summary>
		public override void OnIdle(Dnp3AppChannel channel)
		{
			channel.DoIdle();
		}

		/// <summary>
		/// Maps an outgoing APDU's function and CON flag to the state the channel waits in while it
		/// is sent; it throws ArgumentException for combinations that are not allowed.
		/// </summary>
		private Dnp3AppChannelStateBase NextState(Dnp3AppChannel channel, APFunction apFunction, bool confirm)
		{
			switch (apFunction)
			{
				// A Confirm needs no reply and leaves Sequence alone, so the channel stays Idle.
				case APFunction.Confirm:
					return Dnp3AppChannelStateIdle.Instance;

				// No-acknowledge functions may not ask for confirmation; because no reply will
				// come, the sequence is advanced at once.
				case APFunction.DirectNA:
				case APFunction.FreezeNA:
				case APFunction.FreezeResetNA:
				case APFunction.FreezeTimeNA:
					if (confirm)
					{
						throw new ArgumentException("No ACK function cannot be confirmed", "apFunction");
					}
					channel.IncrementSequence();
					return Dnp3AppChannelStateSend.Instance;
				
				// A response needs a received request first, shown by a non-negative Sequence;
				// with CON the channel later waits for a confirm.
				case APFunction.Response:
				case APFunction.AuthenticationResponse:
					if (channel.Sequence < 0)
					{
						throw new ArgumentException("Cannot respond unil a request has been received", "apFunction");
					}
					if (confirm)
					{
						return Dnp3AppChannelStateSendConfirmed.Instance;
					}
					return Dnp3AppChannelStateSend.Instance;

				// Unsolicited messages follow the same CON rule as responses but need no prior
				// request.
				case APFunction.Unsolicited:
					if (confirm)
					{
						return Dnp3AppChannelStateSendConfirmed.Instance;
					}
					return Dnp3AppChannelStateSend.Instance;
				
				case APFunction.None:
					return Dnp3AppChannelStateSend.Instance;
					
				// Any function not listed above counts as a request. It may not ask for
				// confirmation, and when the channel's parameters say no response is expected, the
				// sequence is advanced now and no reply is awaited.
				default:
					// Everything else is a request msg
					if (confirm)
					{
						throw new ArgumentException("Confirmation not allowed for requests", "apFunction");
					}
					if (channel.AppParameters.NoResponseExpected)
					{
						channel.IncrementSequence();
						return Dnp3AppChannelStateSend.Instance;
					}
					return Dnp3AppChannelStateSendExpectResponse.Instance;
			}
		}
	}

	/// <summary>
	/// Shared base of the sending states: further sends are queued, resend callbacks answer false,
	/// and a failed transmission goes through the channel's retry logic. OnSendSuccess is left to
	/// each subclass.
	/// </summary>
	public class Dnp3AppChannelStateSendBase : Dnp3AppChannelStateBase
	{
        public Dnp3AppChannelStateSendBase() : base() { }


		public override void Send(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
			channel.QueueSend(apdu, dlFunction, context);
		}

		public override bool OnResendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			return false;
		}

		public override bool OnResendFailure(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			return false;
		}

		public override void OnSendFailure(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			// Passes this state to Retry; when Retry returns true the state is left as it is here.
			// Only a false result ends the exchange with Idle and DoSendFailure.
			if (!channel.Retry(this))
			{
				channel.State = Dnp3AppChannelStateIdle.Instance;
				channel.DoSendFailure(apdu, transport, startTime, endTime, context);
			}
		}
	}

	
	/// <summary>
	/// Sending an APDU that expects no reply.
	/// </summary>
	public class Dnp3AppChannelStateSend : Dnp3AppChannelStateSendBase
	{
		protected static Dnp3AppChannelStateSend instance = null;

		public Dnp3AppChannelStateSend() : base() { }

		internal static Dnp3AppChannelStateSend Instance
		{
			get 
			{
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateSend();
                    }
                    return instance;
                }
            }
		}

		public override void OnSendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			// Idle is set before the callback, so a Send issued from inside DoSendSuccess is
			// handled by Idle.
			channel.State = Dnp3AppChannelStateIdle.Instance;
			channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
		}
	}

	/// <summary>
	/// Used while the stored response is resent for a repeated request; the transmission outcome is
	/// not reported as a success.
	/// </summary>
	public class Dnp3AppChannelStateSendCanceled : Dnp3AppChannelStateSendBase
	{
		protected static Dnp3AppChannelStateSendCanceled instance = null;

		public Dnp3AppChannelStateSendCanceled() : base() { }

		internal static Dnp3AppChannelStateSendCanceled Instance
		{
			get 
			{
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateSendCanceled();
                    }
                    return instance;
                }
            }
		}

		/// <summary>
		/// Resend callbacks answer true only in this state.
		/// </summary>
		public override bool OnResendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			return true;
		}

		public override bool OnResendFailure(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			return true;
		}

		/// <summary>
		/// A successful resend is still reported through DoSendFailure, the same as a failed one.
		/// </summary>
		public override void OnSendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			channel.State = Dnp3AppChannelStateIdle.Instance;
			channel.DoSendFailure(apdu, transport, startTime, endTime, context);
		}

		public override void OnSendFailure(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			channel.State = Dnp3AppChannelStateIdle.Instance;
			channel.DoSendFailure(apdu, transport, startTime, endTime, context);
		}
	}

	
	/// <summary>
	/// Sending an APDU that asked for confirmation; the outcome is reported later by
	/// DoConfirmResponse or DoTimeout, not by DoSendSuccess.
	/// </summary>
	public class Dnp3AppChannelStateSendConfirmed : Dnp3AppChannelStateSendBase
	{
		protected static Dnp3AppChannelStateSendConfirmed instance = null;

		public Dnp3AppChannelStateSendConfirmed() : base() { }

		internal static Dnp3AppChannelStateSendConfirmed Instance
		{
			get 
			{

                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateSendConfirmed();
                    }
                    return instance;
                }
            }
		}
			
		public override void OnSendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			// The Uns flag of the sent APDU decides which confirm the channel waits for; the timer
			// then limits the wait.
			if (!apdu.ApplicationControl.Uns)
			{
				channel.State = Dnp3AppChannelStateWaitForSolicitedConfirm.Instance;
			}
			else
			{
				channel.State = Dnp3AppChannelStateWaitForUnsolicitedConfirm.Instance;
			}
			channel.StartTimer();
		}
	}
	
	/// <summary>
	/// Sending a request that expects a response.
	/// </summary>
	public class Dnp3AppChannelStateSendExpectResponse : Dnp3AppChannelStateSendBase
	{
		protected static Dnp3AppChannelStateSendExpectResponse instance = null;

		public Dnp3AppChannelStateSendExpectResponse() : base() { }

		internal static Dnp3AppChannelStateSendExpectResponse Instance
		{
			get 
			{
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateSendExpectResponse();
                    }
                    return instance;
                }
            }
		}
			
		/// <summary>
		/// The state and timer are set before DoSendSuccess, so a response handled after the
		/// callback already finds the channel waiting for it.
		/// </summary>
		public override void OnSendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			channel.State = Dnp3AppChannelStateWaitForFirstResponse.Instance;
			channel.StartTimer();
            channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
		}
	}

	
	/// <summary>
	/// Waiting for the confirm of a solicited response sent with CON.
	/// </summary>
	public class Dnp3AppChannelStateWaitForSolicitedConfirm : Dnp3AppChannelStateBase
	{
		protected static Dnp3AppChannelStateWaitForSolicitedConfirm instance = null;

		public Dnp3AppChannelStateWaitForSolicitedConfirm() : base() { }

		internal static Dnp3AppChannelStateWaitForSolicitedConfirm Instance
		{
			get
			{
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateWaitForSolicitedConfirm();
                    }
                    return instance;
                }
            }
		}
			
		/// <summary>
		/// Only a confirm with Uns clear and the current sequence is accepted: the timer stops, the
		/// sequence advances and the channel goes Idle. Example: with Sequence 2, a solicited
		/// confirm numbered 2 completes the exchange, while one numbered 1 is only logged and the
		/// timer keeps running.
		/// </summary>
		public override void OnConfirm(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			if (!apdu.ApplicationControl.Uns && channel.Sequence == apdu.ApplicationControl.Sequence)
			{
				channel.CancelTimer();
				channel.IncrementSequence();
				channel.State = Dnp3AppChannelStateIdle.Instance;
				channel.DoConfirmResponse(apdu, transport, startTime, endTime, context);
			}
			else
			{
				Console.WriteLine("Unexpected confirm: sequence = {0} {1}", apdu.ApplicationControl.Sequence, this);
			}
		}
	
		/// <summary>
		/// A request with a new sequence ends the wait: Sequence is adopted, the channel goes Idle
		/// and the request is delivered. A repeat of the accepted request gets the stored response
		/// again and the wait continues. Any other request is delivered, and the channel goes Idle
		/// unless it is an AuthenticationRequest.
		/// </summary>
		public override void OnRequest(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			if (apdu.ApplicationControl.Sequence != channel.Sequence)
			{
				channel.Sequence = apdu.ApplicationControl.Sequence;
				channel.State = Dnp3AppChannelStateIdle.Instance;
				channel.DoRequest(apdu, transport, startTime, endTime, context);
			}
			else if (apdu.ApplicationFragment.Equals(channel.AcceptedApdu.ApplicationFragment))
			{
				// Resend the accepted response message
				channel.QueueSend(channel.ResponseApdu, DLFunction.ReqUserData, null);
				return;
			}
			else
			{
				if (apdu.ApplicationFunction != APFunction.AuthenticationRequest)
				{
					channel.State = Dnp3AppChannelStateIdle.Instance;
				}
				channel.DoRequest(apdu, transport, startTime, endTime, context);
			}
		}
		
		/// <summary>
		/// Sends during the wait are queued; SendState only stamps the sequence and changes neither
		/// the state nor NumberRetries.
		/// </summary>
		public override void Send(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
            channel.QueueSend(apdu, dlFunction, context);
		}

		public override void SendState(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
            if (apdu.ApplicationFunction != APFunction.Confirm)
            {
                apdu.ApplicationControl.Sequence = (byte)channel.Sequence;
                apdu.SetControl(apdu.ApplicationControl);
            }
		}

		/// <summary>
		/// Transmissions completed during the wait, such as a resent response, leave the state
		/// unchanged.
		/// </summary>
		public override void OnSendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
		}

		/// <summary>
		/// Retries go through SendConfirmed; when Retry returns false the channel goes Idle and
		/// reports the timeout.
		/// </summary>
		public override void OnTimeout(Dnp3AppChannel channel, object context)
		{
			if (!channel.Retry(Dnp3AppChannelStateSendConfirmed.Instance))
			{
				channel.State = Dnp3AppChannelStateIdle.Instance;
				channel.DoTimeout(context);
			}
		}
	}

	
	/// <summary>
	/// Waiting for the confirm of an unsolicited message sent with CON.
	/// </summary>
	public class Dnp3AppChannelStateWaitForUnsolicitedConfirm : Dnp3AppChannelStateBase
	{
		protected static Dnp3AppChannelStateWaitForUnsolicitedConfirm instance = null;

		public Dnp3AppChannelStateWaitForUnsolicitedConfirm() : base() { }

		internal static Dnp3AppChannelStateWaitForUnsolicitedConfirm Instance
		{
			get
			{
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateWaitForUnsolicitedConfirm();
                    }
                    return instance;
                }
            }
		}

		public override void Send(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
            channel.QueueSend(apdu, dlFunction, context);
		}

		public override void SendState(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
            if (apdu.ApplicationFunction != APFunction.Confirm)
            {
                apdu.ApplicationControl.Sequence = (byte)channel.Sequence;
                apdu.SetControl(apdu.ApplicationControl);
            }
        }

		public override void OnSendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
		}
	
		/// <summary>
		/// Accepts only a confirm with Uns set and the current sequence; anything else is logged
		/// and the wait goes on.
		/// </summary>
		public override void OnConfirm(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			if (apdu.ApplicationControl.Uns && channel.Sequence == apdu.ApplicationControl.Sequence)
			{
				channel.CancelTimer();
				channel.IncrementSequence();
				channel.State = Dnp3AppChannelStateIdle.Instance;
				channel.DoConfirmResponse(apdu, transport, startTime, endTime, context);
			}
			else
			{
				Console.WriteLine("Unexpected uns confirm: sequence = {0} {1}", apdu.ApplicationControl.Sequence, this);
			}
		}

		/// <summary>
		/// Only a request with Uns set and the current sequence is delivered, and the state stays
		/// as it is; others are logged.
		/// </summary>
		public override void OnRequest(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			if (apdu.ApplicationControl.Uns && channel.Sequence == apdu.ApplicationControl.Sequence)
			{
				channel.DoRequest(apdu, transport, startTime, endTime, context);
			}
			else
			{
				Console.WriteLine("Unexpected Request {0}", this);
			}
		}

		/// <summary>
		/// Unlike the solicited case, a timeout here is not retried: the channel goes straight to
		/// Idle and reports it.
		/// </summary>
		public override void OnTimeout(Dnp3AppChannel channel, object context)
		{
			channel.State = Dnp3AppChannelStateIdle.Instance;
			channel.DoTimeout(context);
		}
	}

	/// <summary>
	/// Shared base of the states waiting for a response. A completed transmission is reported
	/// without a state change, and a timeout is retried through SendExpectResponse until Retry
	/// returns false.
	/// </summary>
	public class Dnp3AppChannelStateWaitForResponseBase : Dnp3AppChannelStateBase
	{
        public Dnp3AppChannelStateWaitForResponseBase() : base() { }

		public override void Send(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
			channel.QueueSend(apdu, dlFunction, context);
		}

		public override void SendState(Dnp3AppChannel channel, Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
		{
            if (apdu.ApplicationFunction != APFunction.Confirm)
            {
                apdu.ApplicationControl.Sequence = (byte)channel.Sequence;
                apdu.SetControl(apdu.ApplicationControl);
            }
		}

		public override void OnSendSuccess(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
		}
		
		public override void OnTimeout(Dnp3AppChannel channel, object context)
		{
			if (!channel.Retry(Dnp3AppChannelStateSendExpectResponse.Instance))
			{
				channel.State = Dnp3AppChannelStateIdle.Instance;
				channel.DoTimeout(context);
			}

		}
	}
	
	/// <summary>
	/// Waiting for the first fragment of the response to a sent request.
	/// </summary>
	public class Dnp3AppChannelStateWaitForFirstResponse : Dnp3AppChannelStateWaitForResponseBase
	{
		protected static Dnp3AppChannelStateWaitForFirstResponse instance = null;

		public Dnp3AppChannelStateWaitForFirstResponse() {}

		internal static Dnp3AppChannelStateWaitForFirstResponse Instance
		{
			get
			{
                lock (Dnp3AppChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppChannelStateWaitForFirstResponse();
                    }
                    return instance;
                }
            }
		}
			
		/// <summary>
		/// A fragment without FIR is logged and dropped, and the timer keeps running. With FIR the
		/// timer stops; a sequence that differs from channel.Sequence returns the channel silently
		/// to Idle. Example: with Sequence 4, a fragment numbered 4 with FIN is final, and one
		/// without FIN is partial, restarting the timer for the remaining fragments.
		/// </summary>
		public override void OnResponse(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
		{
			if (!apdu.ApplicationControl.Fir)
			{
				Console.WriteLine("Unexpected FIR");
				return;
			}
			channel.CancelTimer();
			if (apdu.ApplicationControl.Sequence != channel.Sequence)
			{
				// Ignore
				channel.State = Dnp3AppChannelStateIdle.Instance;
				return;
			}
			if (apdu.ApplicationControl.Fin)
			{
				channel.State = Dnp3AppChannelStateIdle.Instance;
				channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
				return;
			}
			channel.State = Dnp3AppChannelStateWaitForFinalResponse.Instance;
			channel.StartTimer();
            channel.DoPartialResponse(apdu, transport, startTime, endTime, context);
		}

        /// <summary>
        /// Applies the same FIR, sequence and FIN checks as OnResponse to an unsolicited fragment
        /// that arrives while a response is awaited.
        /// </summary>
        public override void OnUnsolResponse(Dnp3AppChannel channel, Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context)
        {
            if (!apdu.ApplicationControl.Fir)
            {
                Console.WriteLine("Unexpected FIR");
                return;
            }
            channel.CancelTimer();
            if (apdu.ApplicationControl.Sequence != channel.Sequence)
            {
                // Ignore
                channel.State = Dnp3AppChannelStateIdle.Instance;
                return;
            }
            if (apdu.ApplicationControl.Fin)
            {
                channel.State = Dnp3AppChannelStateIdle.Instance;
                channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                return;
            }
            channel.State = Dnp3AppChannelStateWaitForFinalResponse.Instance;
            channel.StartTimer();
            channel.DoPartialResponse(apdu, transport, startTime, endTime, context);
			Console.WriteLine("Unexpected Unsolicited Response {0}", this);
		}
	}

}
