using BaseData;
using Iec101 = BaseData.Iec101;

namespace Protocols.Dnp3.SaV2
{
   /// <summary>
   /// Channel state when performing operations in transmit mode.
   /// </summary>
   public class Dnp3AppSaV2ChannelStateSendBase : Dnp3AppSaV2ChannelStateBase
   {
      #region Construction

      public Dnp3AppSaV2ChannelStateSendBase()
      { 
      }

      #endregion

      #region Operations

      /// <summary>
      /// Send an APDU enqueueing the apdu if the state allows send operations.
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="apdu">The APDU to send.</param>
      /// <param name="numRetries">The number of retries to perform if send fails and retry fn is provided.</param>
      /// <param name="context">User context.</param>
      public override void Send(
         Dnp3AppSaV2Channel channel,
         Dnp3AppApdu apdu,
         Iec101.DLFunction dlFunction,
         int numRetries, 
         object context)
      {
         channel.NumberRetries = numRetries;
         channel.QueueSend(apdu, dlFunction, numRetries, context);
      }

      /// <summary>
      /// Handle a transport request failure. 
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="apdu">The APDU that failed to send.</param>
      /// <param name="transport">The transport information for the APDU that failed to send.</param>
      /// <param name="stateEvent">The event that started the data link send.</param>
      /// <param name="startTime">The APDU creation time.</param>
      /// <param name="endTime">The transmit completion time.</param>
      /// <param name="context">User provided context.</param>
      public override void OnSendFailure(
         Dnp3AppSaV2Channel channel,
         Dnp3AppApdu apdu, 
         TransportDnp3 transport, 
         Dnp3AppSaV2StateEvent stateEvent, 
         VelroNex startTime, 
         VelroNex endTime, 
         object context)
      {
         // Retry receives this state so that a retried send comes back through the same send
         // state; the channel returns to idle and reports failure only after retries run out.
         if (!channel.Retry(this))
         {
            channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
            channel.DoSendFailure(apdu, transport, startTime, endTime, context);
         }
      }

      /// <summary>
      /// Timeout event handler. Called when the timer performs timeout interval processing.  This must be configured
      /// into the timer queue via a timer component.
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="rtuId">The RTU associated with the timeout.</param>
      /// <param name="context">User-provided context.</param>
      public override void OnTimeout(Dnp3AppSaV2Channel channel, ushort rtuId, object context)
      {
         // After a timeout the channel always moves to the key-status send state, so the next send
         // success is read as a key status request.
         channel.DoTimeout(context);
         channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse.Instance;
      }

      #endregion
   }
}
