using BaseData;

namespace Protocols.Dnp3.SaV2
{
   /// <summary>
   /// Channel state when awaiting transmit to complete a Key Status Request transmit operation.
   /// </summary>
   public class Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse : Dnp3AppSaV2ChannelStateSendBase
   {
      #region Data Members

      protected static Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse instance;

      #endregion

      #region Construction

      public Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse()
      { 
      }

      #endregion

      #region Properties

      #region Instance

      /// <summary>
      /// Singleton instance for this class.
      /// </summary>
      internal static Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse Instance
      {
         get
         {
            lock (lockObject)
            {
               if (instance == null)
               {
                  instance = new Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse();
               }

               return instance;
            }
         }
      }

      #endregion

      #endregion

      #region Operations

      /// <summary>
      /// Handle successful transport send notification and follow appropriate action.
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="apdu">The APDU sent.</param>
      /// <param name="transport">The transport containing the data link information.</param>
      /// <param name="stateEvent">The event that started the data link send.</param>
      /// <param name="startTime">The APDU creation time.</param>
      /// <param name="endTime">The transmit completion time.</param>
      /// <param name="context">User context.</param>
      public override void OnSendSuccess(
         Dnp3AppSaV2Channel channel,
         Dnp3AppApdu apdu, 
         TransportDnp3 transport, 
         Dnp3AppSaV2StateEvent stateEvent, 
         VelroNex startTime, 
         VelroNex endTime, 
         object context)
      {
         // Only a KeyStatusRequest send moves on to waiting for the key status response; any other
         // completion leaves the state unchanged and is not reported.
         switch (stateEvent)
         {
            case Dnp3AppSaV2StateEvent.KeyStatusRequest:
            {
               // The wait state is set before success is reported, so a response that arrives
               // during DoSendSuccess is handled by the wait state.
               channel.State = Dnp3AppSaV2ChannelStateWaitForKeyStatusResponse.Instance;
               channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
               break;
            }
         }
      }

      #endregion
   }
}
