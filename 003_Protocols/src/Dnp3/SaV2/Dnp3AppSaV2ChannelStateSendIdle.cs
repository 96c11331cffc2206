using BaseData;

namespace Protocols.Dnp3.SaV2
{
   /// <summary>
   /// Channel state when returning to idle following a send and 
   /// awating notification to complete a send.
   /// </summary>
   public class Dnp3AppSaV2ChannelStateSendIdle : Dnp3AppSaV2ChannelStateSendBase
   {
      #region Data Members

      protected static Dnp3AppSaV2ChannelStateSendIdle instance;

      #endregion

      #region Construction

      public Dnp3AppSaV2ChannelStateSendIdle()
      { 
      }

      #endregion

      #region Properties

      #region Instance

      /// <summary>
      /// Singleton instance for this class.
      /// </summary>
      internal static Dnp3AppSaV2ChannelStateSendIdle Instance
      {
         get
         {
            lock (lockObject)
            {
               if (instance == null)
               {
                  instance = new Dnp3AppSaV2ChannelStateSendIdle();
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
         switch (stateEvent)
         {
            // These events end an exchange, so a successful send returns the channel to idle and
            // is reported.
            case Dnp3AppSaV2StateEvent.Null:
            case Dnp3AppSaV2StateEvent.KeyStatusNotOk:
            case Dnp3AppSaV2StateEvent.KeyStatusOk:
            case Dnp3AppSaV2StateEvent.KeyStatusInvalid:
            case Dnp3AppSaV2StateEvent.ReplyOk:
            case Dnp3AppSaV2StateEvent.ReplyInvalid:
            case Dnp3AppSaV2StateEvent.AuthError:
            {
               channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
               channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
               break;
            }
            // Challenge completions are absorbed without leaving SendIdle or reporting success.
            case Dnp3AppSaV2StateEvent.ChallengeOk:
            {
               break;
            }
            case Dnp3AppSaV2StateEvent.ChallengeInvalid:
            {
               break;
            }
         }
      }

      #endregion
   }
}
