using BaseData;
using Iec101 = BaseData.Iec101;

namespace Protocols.Dnp3.SaV2
{
   /// <summary>
   /// Channel state when awaiting a response transmit operation.
   /// </summary>
   public class Dnp3AppSaV2ChannelStateWaitForResponseBase : Dnp3AppSaV2ChannelStateBase
   {
      #region Construction

      public Dnp3AppSaV2ChannelStateWaitForResponseBase()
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
      /// Timeout event handler. If configured to retry, will retry the operation; otherwise, signals a timeout to the 
      /// user and returns to idle state.
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="rtuId">The RTU associated with the timeout.</param>
      /// <param name="context">User-provided context.</param>
      public override void OnTimeout(Dnp3AppSaV2Channel channel, ushort rtuId, object context)
      {
         // The retry runs through the key-status send state, so a retried operation completes as a
         // key status request.
         if (!channel.Retry(Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse.Instance))
         {
            // Return to idle for exception
            channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
            // Idle is set before the timeout is signalled, so a send started from the timeout
            // callback is queued in idle.
            channel.DoTimeout(context);
         }
      }

      #endregion
   }
}
