using BaseData;

namespace Protocols.Dnp3.SaV2
{
   /// <summary>
   /// Channel state when awaiting transmit to complete a Key Change confirm transmit operation.
   /// </summary>
   public class Dnp3AppSaV2ChannelStateSendExpectKeyChangeConfirmResponse : Dnp3AppSaV2ChannelStateSendBase
   {
      #region Data Members

      protected static Dnp3AppSaV2ChannelStateSendExpectKeyChangeConfirmResponse instance;

      #endregion

      #region Construction

      public Dnp3AppSaV2ChannelStateSendExpectKeyChangeConfirmResponse()
      { 
      }

      #endregion

      #region Properties

      #region Instance

      /// <summary>
      /// Singleton instance for this class.
      /// </summary>
      internal static Dnp3AppSaV2ChannelStateSendExpectKeyChangeConfirmResponse Instance
      {
         get
         {
            lock (lockObject)
            {
               if (instance == null)
               {
                  instance = new Dnp3AppSaV2ChannelStateSendExpectKeyChangeConfirmResponse();
               }

               return instance;
            }
         }
      }

      #endregion

      #endregion

      #region Operations

      /// <summary>
      /// Handle successful transport send notification.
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
         // Key change sends, valid or invalid, both move on to waiting for the confirm; other
         // events are ignored here.
         switch (stateEvent)
         {
            case Dnp3AppSaV2StateEvent.KeyChangeOk:
            {
               // The state changes before DoSendSuccess so that a confirm arriving in that call
               // reaches the wait state.
               channel.State = Dnp3AppSaV2ChannelStateWaitForKeyChangeConfirmResponse.Instance;
               channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
               break;
            }
            case Dnp3AppSaV2StateEvent.KeyChangeInvalid:
            {
               channel.State = Dnp3AppSaV2ChannelStateWaitForKeyChangeConfirmResponse.Instance;
               channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
               break;
            }
         }
      }

      #endregion
   }
}
