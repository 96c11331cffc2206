using System;
using BaseData;
using BaseData.Iec101;
using BaseData.Messages;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Summary description for Dnp3AppChannelUnsolicited.
	/// </summary>
	public class Dnp3AppChannelUnsolicited : Dnp3AppChannel
	{
		#region Public attributes

		/// <summary>
		///	Provides access to the master field.
		/// </summary>
		/// <value>
		///		The value of the master field.
		/// </value>
		/// <remarks>
		///		<list type="table">
		///			<listheader>
		///				<term>
		///					Term
		///				</term>
		///				<description>
		///					Description
		///				</description>
		///			</listheader>
		///			<item>
		///				<term>
		///					Set
		///				</term>
		///				<description>
		///					To set the field value include the following statement, where &quot;val&quot; is the value to which the field should be set.<br/>
		///					Master = val
		///				</description>
		///			</item>
		///			<item>
		///				<term>
		///					Get
		///				</term>
		///				<description>
		///					The value of the field may be retrieved with the following expression.<br/>
		///					val = Master
		///				</description>
		///			</item>
		///		</list>
		///	</remarks>
		#region Master

		public bool Master {get; set;}
		
		#endregion

		#endregion
		#region Constructors
		/// <summary>
		///	Constructor that initializes all fields to their default values.
		/// </summary>
		public Dnp3AppChannelUnsolicited 
		(
			Dnp3ApplicationOptions appOptions,
			Dnp3ApplicationParameters appParameters,
			bool master
		)
		: base (appOptions, appParameters)
		{
			// Master must be set before Reset runs, because Reset picks the starting state from
			// it.
			Master = master;
			Reset();
		}

		#endregion
		#region Public methods
		/// <summary>
		/// This DNP3 application protocol API is used by the underlying transport provider to pass a received
		/// application unsolicited response message into the application layer for processing.
		/// </summary>
		/// <param name="apdu">
		/// The message received. referenced.
		/// </param>
		/// <param name="transport">
		///	A reference to the underlying transport layer that may be used to respond directly to the underlying
		///	transport. May be set null if not relevant.
		/// </param>
		/// <param name="startTime">
		///	The time the first character of the application message was received.
		/// </param>
		/// <param name="endTime">
		///	The time the last character of the application message was received.
		///</param>
		/// <param name="context">
		///	A context pointer, managed by the underlying transport provider, which may be used by this function for
		///	any purpose.
		/// </param>
		public void OnUnsolResponse
		(
			Dnp3AppApdu apdu,
			TransportDnp3 transport,
			VelroNex startTime,
			VelroNex endTime,
			Object context
		)
		{
			// Incoming unsolicited responses are handed to the current state under the channel
			// lock, so state changes from concurrent transport callbacks are serialized.
			lock (Lock)
				State.OnUnsolResponse
				(
					this,
					apdu,
					transport,
					startTime,
					endTime,
					context
				);
		}

		/// <summary>
		/// This DNP3 application protocol API is used by the underlying transport provider to pass a received
		/// application request message into the application layer for processing.
		/// </summary>
		/// <param name="apdu">
		/// The message received. referenced.
		/// </param>
		/// <param name="transport">
		///	A reference to the underlying transport layer that may be used to respond directly to the underlying
		///	transport. May be set null if not relevant.
		/// </param>
		/// <param name="startTime">
		///	The time the first character of the application message was received.
		/// </param>
		/// <param name="endTime">
		///	The time the last character of the application message was received.
		///</param>
		/// <param name="context">
		///	A context pointer, managed by the underlying transport provider, which may be used by this function for
		///	any purpose.
		/// </param>
		public void OnRequest
		(
			Dnp3AppApdu apdu,
			TransportDnp3 transport,
			VelroNex startTime,
			VelroNex endTime,
			Object context
		)
		{
			// Requests go through the same lock and current state as unsolicited responses.
			lock (Lock)
				State.OnRequest
				(
					this,
					apdu,
					transport,
					startTime,
					endTime,
					context
				);
		}

		public override void Reset()
		{
			// The base reset runs first; the starting state is then chosen from Master, so a
			// master begins in the unsolicited startup state and an outstation begins idle.
			base.Reset();
			if (Master)
				State = Dnp3AppChannelStateUnsolStartup.Instance;
			else
				State = Dnp3AppChannelStateIdle.Instance;
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Only APDUs with the UNS bit set are handled here; all other sends are left to other
		/// channels.
		/// </summary>
		protected override void OnSendRequest(object sender, Dnp3AppApduEvent e)
		{
			if (e.Apdu.ApplicationControl.Uns)
			{
				State.Send(this, e.Apdu, e.DlFunction, e.NumRetries, e.Context);
			}
		}

		protected override void OnSendResponse(object sender, Dnp3AppApduEvent e)
		{
			if (e.Apdu.ApplicationControl.Uns)
			{
				State.Send(this, e.Apdu, e.DlFunction, e.NumRetries, e.Context);
			}
		}

		/// <summary>
		/// Completion and failure are passed to the state only for unsolicited APDUs, matching the
		/// filter used when sending.
		/// </summary>
		protected override void OnSendComplete(object sender, Dnp3AppApduEvent e)
		{
			if (e.Apdu.ApplicationControl.Uns)
			{
				State.OnSendSuccess(this, e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
			}
		}

		protected override void OnSendFailure(object sender, Dnp3AppApduEvent e)
		{
			if (e.Apdu.ApplicationControl.Uns)
			{
				State.OnSendFailure(this, e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
			}
		}

		/// <summary>
		/// An unsolicited response is raised as a final response, so it goes through the same
		/// finishing path as a solicited final response.
		/// </summary>
		protected override void OnReceiveResponse(object sender, Dnp3AppApduEvent e)
		{
			if (e.Apdu.ApplicationControl.Uns)
			{
				RaiseFinalResponse(e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
			}
		}

		protected override void OnReceiveFinalResponse(object sender, Dnp3AppApduEvent e)
		{
			if (e.Apdu.ApplicationControl.Uns)
			{
				// FIN separates the last fragment from a partial one; both are handled only when
				// UNS is set.
				if (e.Apdu.ApplicationControl.Fin)
					DoFinishFinalResponse(e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
				else
					DoFinishPartialResponse(e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
			}
		}

		/// <summary>
		/// A request is finished here only when it carries both UNS and FIN; partial unsolicited
		/// requests are ignored.
		/// </summary>
		protected override void OnReceiveRequest(object sender, Dnp3AppApduEvent e)
		{
			if (e.Apdu.ApplicationControl.Uns && e.Apdu.ApplicationControl.Fin)
			{
				DoFinishRequest(e.Apdu, e.Transport, e.StartTime, e.EndTime, e.Context);
			}
		}

		/// <summary>
		/// Response timeouts are ignored on this channel.
		/// </summary>
		protected override void OnResponseTimeout(object sender, Dnp3AppTimeoutEvent e)
		{
		}

		#endregion
	}
}
