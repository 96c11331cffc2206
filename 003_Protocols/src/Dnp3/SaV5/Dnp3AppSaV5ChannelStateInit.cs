using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
	/// <summary>State for when DNP application is file.
	/// <ul>
	/// <li>Next States:
	///   <ul>
	///   <li>Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse - in response
	///     to a response needing a key exchange.</li>
	///   <li>Dnp3AppSaV5ChannelStateIdle - otherwise.</li>
	///   </ul>
	/// </li>
	/// </ul>
	/// </summary>
	public class Dnp3AppSaV5ChannelStateInit : Dnp3AppSaV5ChannelStateBase
	{
		/// <summary>Instance.</summary>
		protected static Dnp3AppSaV5ChannelStateInit instance;
		/// <summary>Instance accessor.</summary>
		internal static Dnp3AppSaV5ChannelStateInit Instance
		{
			get
			{
				// The lock makes sure only one instance is created when several channels read
				// Instance at the same time; the object is shared by every channel, so it must not
				// hold per-channel data.
				lock (lockObject)
				{
					if (instance == null)
					{
						instance = new Dnp3AppSaV5ChannelStateInit();
					}
					return instance;
				}
			}
		}

		/// <summary>Static constructor.</summary>
		static Dnp3AppSaV5ChannelStateInit()
		{
		}

		/// <summary>Initializing constructor.</summary>
		public Dnp3AppSaV5ChannelStateInit()
		{
		}

		/// <summary>Called after an unsolicited request has been sent.</summary>
		/// <param name="channel">The channel that sent the data.</param>
		/// <param name="apdu">The application reply that was sent.</param>
		/// <param name="dlFunction">The DLPDU reply that was sent.</param>
		/// <param name="numRetries">Number of retries.</param>
		/// <param name="context">The send context.</param>
		public override void Send(Dnp3AppSaV5Channel channel,
			Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries,
			object context)
		{
			// Only a master starts a key status exchange, and only when the outgoing message is
			// not itself an authentication request and the test option that skips key changes is
			// off.
			if ((apdu.ApplicationFunction != APFunction.AuthenticationRequest) &&
				(!channel.AuthenticationOptions.TestNoKeyChange) &&
				(channel.StationType == Iec.StationType.Primary))
			{
				// The state is switched before the key status request is sent so its reply goes to
				// the expecting state.
				channel.State = 
					Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse.
					Instance;
				// Format a new KeyStatus message.
				channel.DoSendKeyStatusRequest();
			}
			// The application message is queued after the key status request, so it goes out once
			// the key exchange has been handled.
			channel.NumberRetries = numRetries;
			channel.QueueSend(apdu, dlFunction, numRetries, context);
		}
		/// <summary> called when a send operation succeeds.</summary>
		/// <param name="channel">The channel that sent the data.</param>
		/// <param name="apdu">The application reply that was sent.</param>
		/// <param name="transport">The transport.</param>
		/// <param name="stateEvent">The event.</param>
		/// <param name="startTime">The start time of the send op.</param>
		/// <param name="endTime">The end time of the send op.</param>
		/// <param name="context">The send context.</param>
		public override void OnSendSuccess(Dnp3AppSaV5Channel channel,
			Dnp3AppApdu apdu, TransportDnp3 transport,
			Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
			VelroNex endTime, object context)
		{
			channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
		}
		/// <summary>Called when a send operation fails.</summary>
		/// <param name="channel">The channel that sent the data.</param>
		/// <param name="apdu">The application reply that was sent.</param>
		/// <param name="transport">The transport.</param>
		/// <param name="stateEvent">The event.</param>
		/// <param name="startTime">The start time of the send op.</param>
		/// <param name="endTime">The end time of the send op.</param>
		/// <param name="context">The send context.</param>
		public override void OnSendFailure(Dnp3AppSaV5Channel channel,
			Dnp3AppApdu apdu, TransportDnp3 transport,
			Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
			VelroNex endTime, object context)
		{
			channel.DoSendFailure(apdu, transport, startTime, endTime, context);
		}

		/// <summary>Called after a response has been received (in response to
		/// a solicited request).</summary>
		/// <param name="channel">The channel that received the
		/// message.</param>
		/// <param name="apdu">The application reply received.</param>
		/// <param name="transport">The transport.</param>
		/// <param name="stateEvent">The event.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="context">The context object.</param>
		public override void OnResponse(Dnp3AppSaV5Channel channel,
			Dnp3AppApdu apdu, TransportDnp3 transport,
			Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
			VelroNex endTime, object context)
		{
			// Any other event gets normal response processing and leaves the channel in this
			// state.
			switch (stateEvent)
			{
				// Bad response from Key Status.  Spec says to review key then
				// go to Limbo. 
				case Dnp3AppSaV5StateEvent.KeyStatusNotOk:
					// Caller will do something about this.
					channel.DoProcessInvalidKeyChange(transport.DataLink.
						RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));
					// do normal processing of response
					channel.DoFinalResponse(apdu, transport, startTime,
						endTime, context);
					return;
					
				// Good key response.  Spec says to go to Idle.  We do that and
				// then update the crypto key state.
				case Dnp3AppSaV5StateEvent.KeyStatusOk:
					// Idle is set before the key change is processed, so any work it triggers runs
					// against the Idle state.
					channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
					// Caller will do something about this.
					channel.DoProcessKeyChange(transport.DataLink.RtuId(),
						Dnp3AppSaV5Channel.GetUserKey(apdu));
					// do normal processing of response
					channel.DoFinalResponse(apdu, transport, startTime,
						endTime, context);
					return;
			}
			// do normal processing of response
			channel.DoFinalResponse(apdu, transport, startTime, endTime,
				context);
		}
		/// <summary>Figure out what is the next state based on what we received
		/// and needs to be sent.</summary>
		/// <param name="channel">The channel.</param>
		/// <param name="apFunction">The application function.</param>
		/// <param name="confirm">Is confirmation requested or needs to be
		/// sent?</param>
		/// <returns>The next state.</returns>
		private Dnp3AppSaV5ChannelStateBase NextState(Dnp3AppSaV5Channel channel,
			APFunction apFunction, bool confirm)
		{
			// The arguments are ignored and the result is always Idle.
			return
			    Dnp3AppSaV5ChannelStateIdle.Instance;
		}

    }
}
