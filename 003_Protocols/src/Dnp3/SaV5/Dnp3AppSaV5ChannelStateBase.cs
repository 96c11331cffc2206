using System;

using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
	/// <summary>Base class for the channel states.</summary>
	public class Dnp3AppSaV5ChannelStateBase
	{
		/// <summary>A lock for instance generation.</summary>
		protected static readonly object lockObject = new object();

		/// <summary>Initializing constructor.</summary>
		public Dnp3AppSaV5ChannelStateBase()
		{
		}
		/// <summary>Raise an exception complaining about ad invalid state
		/// change.</summary>
		/// <param name="methodName">The name of the method.</param>
		/// <exception cref="Dnp3AppSaV5ChannelStateException">Always.</exception>
		protected void RaiseInvalidState(string methodName)
		{
			// The concrete state class name goes into the message so the failing state and method
			// can both be identified.
			string message = string.Format(
				"State: {0}, Method {1}", GetType().Name, methodName);
			throw new Dnp3AppSaV5ChannelStateException(message);
		}

		/// <summary>Helper to initiate a re-key.</summary>
		/// <param name="channel">The channel.</param>
		/// <param name="rtuId">The RTU id.</param>
		/// <param name="userKey">The user key.</param>
		protected void ProcessAuthenticationError(Dnp3AppSaV5Channel channel,
			ushort rtuId, uint userKey)
		{
			// The check is less than or equal, so one more rekey than MaxAuthenticationRekeys is
			// allowed; for example a maximum of 3 permits rekeys while the count is 0 through 3,
			// giving 4 in all.
			if (channel.Statistics[
				(int)Dnp3SecurityStatistics.RekeysAuthenticationFailure]
				<= channel.Statistics.MaxAuthenticationRekeys)
			{
				if (channel.StationType == Iec.StationType.Primary)
				{
					// The rekey count is raised and the failure count cleared before the state
					// changes, so errors raised during the rekey start from zero failures.
					channel.DoStatisticsIncrement(
						Dnp3SecurityStatistics.RekeysAuthenticationFailure);
					channel.DoStatisticsReset(
						Dnp3SecurityStatistics.AuthenticationFailures);
					// The state is set before the key status request goes out, so its reply is
					// handled by the key-status state rather than by this one.
					channel.State =
						Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse.
						Instance;
					channel.DoSendKeyStatusRequest();
				}
				else
				{
					channel.DoStatisticsIncrement(
						Dnp3SecurityStatistics.RekeysAuthenticationFailure);
					channel.DoStatisticsReset(
						Dnp3SecurityStatistics.AuthenticationFailures);
					channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
					// An outstation does not start a key exchange; it goes back to Idle and
					// records the key status as failed for this RTU and user.
					channel.DoSetKeyStatusFailed(rtuId, userKey);
				}
			}
			else
			{
				// Once the rekey limit is passed, failures are only cleared and no further rekey
				// is attempted.
				channel.DoStatisticsReset(
					Dnp3SecurityStatistics.AuthenticationFailures);
			}
		}
		/// <summary>Called when a send operation succeeds.</summary>
		/// <param name="channel">The channel that sent the data.</param>
		/// <param name="apdu">The application reply that was sent.</param>
		/// <param name="transport">The transport.</param>
		/// <param name="stateEvent">The event.</param>
		/// <param name="startTime">The start time of the send op.</param>
		/// <param name="endTime">The end time of the send op.</param>
		/// <param name="context">The send context.</param>
		/// <exception cref="Dnp3AppSaV5ChannelStateException">Always.</exception>
		/// <remarks>This will almost always raise an exception.</remarks>
		public virtual void OnSendSuccess(Dnp3AppSaV5Channel channel,
			Dnp3AppApdu apdu, TransportDnp3 transport,
			Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
			VelroNex endTime, object context)
		{
			// States that may send must override this; reaching the base version means the event
			// arrived in a state that does not expect it.
			RaiseInvalidState("OnSendSuccess");
		}
		/// <summary>Called when a send operation fails.</summary>
		/// <param name="channel">The channel that sent the data.</param>
		/// <param name="apdu">The application reply that was sent.</param>
		/// <param name="transport">The transport.</param>
		/// <param name="stateEvent">The event.</param>
		/// <param name="startTime">The start time of the send op.</param>
		/// <param name="endTime">The end time of the send op.</param>
		/// <param name="context">The send context.</param>
		/// <exception cref="Dnp3AppSaV5ChannelStateException">Always.</exception>
		/// <remarks>This will almost always raise an exception.</remarks>
		public virtual void OnSendFailure(Dnp3AppSaV5Channel channel,
			Dnp3AppApdu apdu, TransportDnp3 transport,
			Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
			VelroNex endTime, object context)
		{
			RaiseInvalidState("OnSendFailure");
		}
		/// <summary>Called after an unsolicited request has been sent.</summary>
		/// <param name="channel">The channel that sent the data.</param>
		/// <param name="apdu">The application reply that was sent.</param>
		/// <param name="dlFunction">The DLPDU reply that was sent.</param>
		/// <param name="numRetries">Number of retries.</param>
		/// <param name="context">The send context.</param>
		/// <exception cref="Dnp3AppSaV5ChannelStateException">Always.</exception>
		/// <remarks>This will always raise an exception.</remarks>
		public virtual void Send(Dnp3AppSaV5Channel channel,
			Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries,
			object context)
		{
		    RaiseInvalidState("Send");
		}

		/// <summary>Called after a request has been received.</summary>
		/// <param name="channel">The channel that received the
		/// message.</param>
		/// <param name="apdu">The application reply received.</param>
		/// <param name="transport">The transport.</param>
		/// <param name="stateEvent">The event.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="context">The context object.</param>
		public virtual void OnRequest(Dnp3AppSaV5Channel channel,
			Dnp3AppApdu apdu, TransportDnp3 transport,
			Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
			VelroNex endTime, object context)
		{
			// Unexpected received traffic is only logged, not thrown, so a stray frame from the
			// line cannot break the channel state machine.
			Console.WriteLine("Unexpected Request {0}", this);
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
		public virtual void OnResponse(Dnp3AppSaV5Channel channel,
			Dnp3AppApdu apdu, TransportDnp3 transport,
			Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
			VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected Response {0}", this);
		}

		/// <summary>Called after an unsolicited response has been
		/// received.</summary>
		/// <param name="channel">The channel that received the
		/// message.</param>
		/// <param name="solChannel">The channel on which to send
		/// responses.</param>
		/// <param name="apdu">The application message received.</param>
		/// <param name="transport">The transport.</param>
		/// <param name="stateEvent">The event.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="context">The context object.</param>
		public virtual void OnUnsolResponse(Dnp3AppSaV5Channel channel,
			Dnp3AppSaV5Channel solChannel, Dnp3AppApdu apdu,
			TransportDnp3 transport, Dnp3AppSaV5StateEvent stateEvent,
			VelroNex startTime, VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected Unsolicited Response {0}", this);
		}

		/// <summary>Called when a transmission timeout has expired.</summary>
		/// <param name="channel">The channel that timed out.</param>
		/// <param name="rtuId">The RTU id.</param>
		/// <param name="context">The context object.</param>
		public virtual void OnTimeout(Dnp3AppSaV5Channel channel,
			ushort rtuId, object context)
		{
			// A timeout is raised as an invalid state because only states waiting for a reply
			// should ever have a timer running.
			RaiseInvalidState("OnTimeout");
		}
		/// <summary>Called after all queues have been transmitted and the
		/// channel is ready to fall to sleep, if desired.</summary>
		/// <remarks>The default implementation does nothing.</remarks>
		public virtual void OnIdle(ushort rtuId, Dnp3AppSaV5Channel channel)
		{
		}
	}
}
