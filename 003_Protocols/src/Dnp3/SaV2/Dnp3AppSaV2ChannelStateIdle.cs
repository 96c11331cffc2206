using System.Diagnostics;
using BaseData;
using Dnp = BaseData.Dnp;
using Iec101 = BaseData.Iec101;

namespace Protocols.Dnp3.SaV2
{
   /// <summary>
   /// Channel state when in normal operating mode and not doing anything in particular.
   /// </summary>
   public class Dnp3AppSaV2ChannelStateIdle : Dnp3AppSaV2ChannelStateBase
   {
      #region Data Members

      protected static Dnp3AppSaV2ChannelStateIdle instance;

      #endregion

      #region Construction

      public Dnp3AppSaV2ChannelStateIdle()
      { 
      }

      #endregion

      #region Properties

      #region Instance

      /// <summary>
      /// Singleton instance for this class.
      /// </summary>
      internal static Dnp3AppSaV2ChannelStateIdle Instance
      {
         get
         {
            lock (lockObject)
            {
               if (instance == null)
               {
                  instance = new Dnp3AppSaV2ChannelStateIdle();
               }

               return instance;
            }
         }
      }

      #endregion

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
      /// Handle successful transport send notification. This should eventually return the state of the 
      /// channel to steady-state idle.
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
         channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
      }

      /// <summary>
      /// Handle a transport send failure. Can dispatch retry event or return state of channel to steady-state idle.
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
         channel.DoSendFailure(apdu, transport, startTime, endTime, context);
      }

      /// <summary>
      /// Process and APDU request.
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="apdu">The APDU request that has been received.</param>
      /// <param name="transport">The transport containing any meta-data.</param>
      /// <param name="stateEvent">The event that started the data link send.</param>
      /// <param name="startTime">The APDU creation time.</param>
      /// <param name="endTime">The transmit completion time.</param>
      /// <param name="context">User context.</param>
      public override void OnRequest(
         Dnp3AppSaV2Channel channel,
         Dnp3AppApdu apdu, 
         TransportDnp3 transport, 
         Dnp3AppSaV2StateEvent stateEvent, 
         VelroNex startTime, 
         VelroNex endTime, 
         object context)
      {
         // Every branch except the aggressive-mode, key-change and challenge cases forwards the
         // request only when the channel has a station type; with StationType None the request is
         // dropped silently.
         switch (stateEvent)
         {
            case Dnp3AppSaV2StateEvent.None:
            case Dnp3AppSaV2StateEvent.Null:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoRequest(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.CriticalAsdu:
            {
               // The critical request is deferred before the challenge goes out, so it can be
               // processed once the reply authenticates it.
               channel.DoProcessDeferCritical(apdu, transport, startTime, endTime, context);

               if (channel.StationType != Iec.StationType.None)
               {
                  // The state is set before DoSendChallenge so that a send completion reported
                  // during that call is handled by the reply-expecting send state, not by idle.
                  channel.State = Dnp3AppSaV2ChannelStateSendExpectReplyResponse.Instance;
                  channel.DoSendChallenge(apdu, channel.AuthenticationOptions.User);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.ReplyOk:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoRequest(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.ReplyInvalid:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoRequest(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.Error:
            case Dnp3AppSaV2StateEvent.AuthError:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoRequest(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.KeyStatusRequest:
            {
               // A key status request from an invalid user is not answered with a key status
               // response; it falls through to normal request handling.
               if (channel.UserValid(transport.DataLink.RtuId(), apdu))
               {
                  if (channel.StationType != Iec.StationType.None)
                  {
                     // Switching to SendIdle first means the send-success notification for this
                     // response returns the channel to idle.
                     channel.State = Dnp3AppSaV2ChannelStateSendIdle.Instance;
                     channel.DoSendKeyStatusResponse(transport.DataLink.RtuId(), apdu);
                  }
               }
               else
               {
                  if (channel.StationType != Iec.StationType.None)
                  {
                     channel.DoRequest(apdu, transport, startTime, endTime, context);
                  }
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.AggressiveOk:
            {
               // Aggressive-mode messages are acted on only when aggressive mode is enabled;
               // otherwise they count as invalid and raise an error.
               if (channel.AuthenticationOptions.AggressiveMode)
               {
                  channel.DoProcessAggressive(apdu);

                  if (channel.StationType != Iec.StationType.None)
                  {
                     // Remove the aggressive mode request if present so that we won't create an infinite request/response loop. Subsequent processing may add a request for static data.
                     apdu.ApplicationObjects.RemoveAll(ap => 
                        ap.GroupType == Dnp.APObjectType.Authentication && 
                        (ap.Variation == 3 ||
                         ap.Variation == 9));

                     channel.DoRequest(apdu, transport, startTime, endTime, context);
                  }
               }
               else
               {
                  channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                  if (channel.StationType != Iec.StationType.None)
                  {
                     // The false flag marks this as a solicited exchange; the unsolicited handler
                     // passes true for the same errors.
                     ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, Dnp.ErrorCode.AggressiveModeNotSupported, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
                  }
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.AggressiveInvalid:
            {
               // The invalid-aggressive statistic is counted whether or not the station type
               // allows an error to be sent.
               channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

               if (channel.StationType != Iec.StationType.None)
               {
                  if (channel.AuthenticationOptions.AggressiveMode)
                  {
                     ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, Dnp.ErrorCode.AuthenticationFailed, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
                  }
                  else
                  {
                     ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, Dnp.ErrorCode.AggressiveModeNotSupported, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
                  }
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.KeyChangeOk:
            {
               // A successful key change clears the invalid-aggressive statistic, so later
               // failures count from zero under the new key.
               channel.DoStatisticsReset(Dnp3SecurityStatistics.ErrorMessagesSent);
               // The key change is recorded before the key status response is built, so the
               // response can reflect the new key state.
               channel.DoProcessKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));

               if (channel.StationType != Iec.StationType.None)
               {
                  channel.State = Dnp3AppSaV2ChannelStateSendIdle.Instance;
                  channel.DoSendKeyStatusResponse(transport.DataLink.RtuId(), apdu);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.KeyChangeInvalid:
            {
               // An invalid key change is still answered with a key status response, so the peer
               // learns that the change failed.
               channel.DoProcessInvalidKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));

               if (channel.StationType != Iec.StationType.None)
               {
                  channel.State = Dnp3AppSaV2ChannelStateSendIdle.Instance;
                  channel.DoSendKeyStatusResponse(transport.DataLink.RtuId(), apdu);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.ChallengeOk:
            {
               channel.DoProcessChallenge(apdu);
               // The challenge is processed and the request forwarded even when StationType is
               // None; only the reply depends on the station type and on DisableReply.
               channel.DoRequest(apdu, transport, startTime, endTime, context);

               if (!channel.AppParameters.DisableReply && channel.StationType != Iec.StationType.None)
               {
                  channel.State = Dnp3AppSaV2ChannelStateSendIdle.Instance;
                  channel.DoSendReply(apdu);
               }
               break;
            }
            default:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoRequest(apdu, transport, startTime, endTime, context);
               }
               break;
            }
         }
      }

      /// <summary>
      /// Process an APDU response.
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="apdu">The APDU response that has been received.</param>
      /// <param name="transport">The transport containing any meta-data.</param>
      /// <param name="stateEvent">The event that started the data link send.</param>
      /// <param name="startTime">The APDU creation time.</param>
      /// <param name="endTime">The transmit completion time.</param>
      /// <param name="context">User context.</param>
      public override void OnResponse(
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
            case Dnp3AppSaV2StateEvent.None:
            case Dnp3AppSaV2StateEvent.Null:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.CriticalAsdu:
            {
               // A secondary station processes critical responses right away; otherwise the update
               // key for this RTU and user must be complete first, or a key status request is sent
               // instead.
               if (channel.StationType == Iec.StationType.Secondary || channel.AuthenticationKeyState.GetKeyStatus(transport.DataLink.RtuId(), channel.AuthenticationOptions.User) == Dnp.UpdateKeyStatus.OK)
               {
                  channel.DoProcessDeferCritical(apdu, transport, startTime, endTime, context);

                  if (channel.StationType != Iec.StationType.None)
                  {
                     channel.State = Dnp3AppSaV2ChannelStateSendExpectReplyResponse.Instance;
                     // The challenge uses user 1 here, whereas the critical request path uses the
                     // configured user.
                     channel.DoSendChallenge(apdu, 1);
                  }
               }
               else
               {
                  // No StationType check guards this branch, so a key status request is sent even
                  // when StationType is None.
                  channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse.Instance;
                  channel.DoSendKeyStatusRequest();
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.ReplyOk:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.ReplyInvalid:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.Error:
            case Dnp3AppSaV2StateEvent.AuthError:
            {
               // Error responses are always passed on, regardless of station type, so the caller
               // learns the outcome of its request.
               channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
               break;
            }
            case Dnp3AppSaV2StateEvent.AggressiveOk:
            {
               if (channel.AuthenticationOptions.AggressiveMode)
               {
                  channel.DoProcessAggressive(apdu);

                  if (channel.StationType != Iec.StationType.None)
                  {
                     // Remove the aggressive mode request if present so that we won't create an infinite request/response loop. Subsequent processing may add a request for static data.
                     apdu.ApplicationObjects.RemoveAll(ap => ap.GroupType == Dnp.APObjectType.Authentication && (ap.Variation == 3 || ap.Variation == 9));
                     channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                  }
               }
               else
               {
                  channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                  if (channel.StationType != Iec.StationType.None)
                  {
                     ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, Dnp.ErrorCode.AggressiveModeNotSupported, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
                  }
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.AggressiveInvalid:
            {
               channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
               if (channel.StationType != Iec.StationType.None)
               {
                  if (channel.AuthenticationOptions.AggressiveMode)
                  {
                     // Both branches report DNP_SEC_AUTH_FAILED for responses, whereas the request
                     // path reports DNP_SEC_AGGRESSIVE_NOT_SUPPORTED when aggressive mode is off.
                     ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, Dnp.ErrorCode.AuthenticationFailed, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
                  }
                  else
                  {
                     ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, Dnp.ErrorCode.AuthenticationFailed, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
                  }
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.ChallengeOk:
            {
               channel.DoProcessChallenge(apdu);

               if (channel.StationType != Iec.StationType.None)
               {
                  // A reply goes out only when the challenge does not request a confirm and
                  // replies are enabled; otherwise the challenge is treated as the final response.
                  if (!apdu.ApplicationControl.Con && !channel.AppParameters.DisableReply)
                  {
                     // The partial response is delivered before the state changes and the reply is
                     // sent.
                     channel.DoResponse(apdu, transport, startTime, endTime, context);
                     channel.State = Dnp3AppSaV2ChannelStateSendIdle.Instance;
                     channel.DoSendReply(apdu);
                  }
                  else
                  {
                     channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                  }
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.KeyStatusNotOk:
            {
               channel.DoProcessInvalidKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));

               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.KeyStatusOk:
            {
               channel.DoProcessKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));

               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            default:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
               }
               break;
            }
         }
      }

      /// <summary>
      /// Process an unsolicited response. Default is to call standard machine processing.
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="solicitedChannel">The channel for this unsolicited operation; if stateful, can be the same as channel parameter.</param>
      /// <param name="apdu">The APDU response that has been received.</param>
      /// <param name="transport">The transport containing any meta-data.</param>
      /// <param name="stateEvent">The state event related to this operation.</param>
      /// <param name="startTime">The APDU creation time.</param>
      /// <param name="endTime">The transmit completion time.</param>
      /// <param name="context">User context.</param>
      public override void OnUnsolResponse(
         Dnp3AppSaV2Channel channel,
         Dnp3AppSaV2Channel solicitedChannel,
         Dnp3AppApdu apdu,
         TransportDnp3 transport, 
         Dnp3AppSaV2StateEvent stateEvent,
         VelroNex startTime,
         VelroNex endTime,
         object context)
      {
         // Events not listed here are ignored for unsolicited responses; there is no default
         // branch.
         switch (stateEvent)
         {
            case Dnp3AppSaV2StateEvent.UnsolicitedNonCriticalAsdu:
            {
               if (channel.StationType != Iec.StationType.None)
               {
                  channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.UnsolicitedCriticalAsdu:
            {
               // If the key is not complete on a non-secondary station, the unsolicited critical
               // response is dropped and no key status request is sent.
               if (channel.StationType == Iec.StationType.Secondary || channel.AuthenticationKeyState.GetKeyStatus(transport.DataLink.RtuId(), channel.AuthenticationOptions.User) == Dnp.UpdateKeyStatus.OK)
               {
                  channel.DoProcessDeferCritical(apdu, transport, startTime, endTime, context);

                  if (channel.StationType != Iec.StationType.None)
                  {
                     channel.State = Dnp3AppSaV2ChannelStateSendExpectReplyResponse.Instance;
                     channel.DoSendChallenge(apdu, 1);
                  }
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.AggressiveOk:
            {
               if (channel.AuthenticationOptions.AggressiveMode)
               {
                  channel.DoProcessAggressive(apdu);

                  if (channel.StationType != Iec.StationType.None)
                  {
                     // Remove the aggressive mode request if present so that we won't create an infinite request/response loop. Subsequent processing may add a request for static data.
                     apdu.ApplicationObjects.RemoveAll(ap => 
                        ap.GroupType == Dnp.APObjectType.Authentication && 
                        (ap.Variation == 3 || 
                        ap.Variation == 9));

                     channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                  }
               }
               else
               {
                  channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                  if (channel.StationType != Iec.StationType.None)
                  {
                     ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, true, Dnp.ErrorCode.AggressiveModeNotSupported, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
                  }
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.AggressiveInvalid:
            {
               channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
               if (channel.StationType != Iec.StationType.None)
               {
                  if (channel.AuthenticationOptions.AggressiveMode)
                  {
                     ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, true, Dnp.ErrorCode.AuthenticationFailed, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
                  }
                  else
                  {
                     ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, true, Dnp.ErrorCode.AggressiveModeNotSupported, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
                  }
               }
               break;
            }
            case Dnp3AppSaV2StateEvent.ChallengeOk:
            {
               channel.DoProcessChallenge(apdu);

               // An unsolicited challenge is passed on only when it requests a confirm.
               if (channel.StationType != Iec.StationType.None && apdu.ApplicationControl.Con)
               {
                   channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
               }
               break;
            }
         }
      }

      /// <summary>
      /// Timeout event handler. Called when a timeout occurs with the following parameters. Default is no change of state.
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="rtuId">The RTU associated with the timeout.</param>
      /// <param name="context">User-provided context.</param>
      public override void OnTimeout(Dnp3AppSaV2Channel channel, ushort rtuId, object context)
      {
         if (channel.StationType != Iec.StationType.None)
         {
            channel.DoTimeout(context);
         }
      }

      /// <summary>
      /// Exercise idle behaviors.
      /// </summary>
      /// <param name="rtuId">The RTU to exercise.</param>
      /// <param name="channel">The channel for this operation.</param>
      public override void OnIdle(ushort rtuId, Dnp3AppSaV2Channel channel)
      {
         // TestNoKeyChange turns off the idle key-status poll entirely.
         if (!channel.AuthenticationOptions.TestNoKeyChange)
         {
            // With StationType 0, the nested StationType.None check can succeed only if None is
            // not the zero value.
            if (channel.StationType == 0)
            {
               // A revoked update key for this RTU and user starts a key status request to recover
               // it.
               if (channel.AuthenticationKeyState.GetKeyStatus(rtuId, channel.AuthenticationOptions.User) == Dnp.UpdateKeyStatus.NotInit)
               {
                  if (channel.StationType != Iec.StationType.None)
                  {
                     channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse.Instance;
                     channel.DoSendKeyStatusRequest();
                  }
               }
            }
         }
      }

      #endregion
      
      #region Helpers

      /// <summary>
      /// What is the next state for this action? Always remain in current state.
      /// </summary>
      /// <param name="channel">The channel for this operation.</param>
      /// <param name="apFunction">The APDU function leading to the this call.</param>
      /// <param name="confirm">Was this in response to a confirm?</param>
      /// <returns>The state to advance to (the same state).</returns>
      private Dnp3AppSaV2ChannelStateBase NextState(Dnp3AppSaV2Channel channel, Dnp.APFunction apFunction, bool confirm)
      {
         // The channel always stays in the idle singleton.
         return Instance;
      }

      #endregion
   }
}
