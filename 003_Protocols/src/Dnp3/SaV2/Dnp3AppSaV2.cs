/*
 * Runs the DNP3 Secure Authentication application layer for one remote station through two channel
 * state machines, one for solicited and one for unsolicited traffic. Both channels share a single
 * set of statistics, key exchange, key state, options and authentication state. Each APDU is
 * routed by its UNS control bit, and ParseApplicationMessage first turns it into a state event for
 * the channel. Frames the channels want sent come back through their SendQueue events and are
 * either raised at once or queued. CheckSend drains that FIFO one frame at a time, and the Sending
 * flag holds the next frame back until SendComplete or SendFailure. Session key timer and counter
 * expiry only reset key states from OnIdle, while the solicited channel is idle.
 */
using System;
using System.Collections.Generic;

using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;

using Protocols.Iec;

namespace Protocols.Dnp3.SaV2 {
  // Dnp3AppSaV2 class handles Dnp3 Secure Authentication application layer communication with an associated station
  // over a solicited and an unsolicited channel, together with a queue of send requests
  public class Dnp3AppSaV2 : IDnp3AppSA {
    #region Public Events
    /// <summary>
    /// The owner handles SendRequest and SendResponse to put frames on the wire; both set Sending
    /// before they are raised.
    /// </summary>
    public event EventHandler<Dnp3AppApduEvent>     SendRequest;
    public event EventHandler<Dnp3AppApduEvent>     SendResponse;
    /// <summary>
    /// Raised once a send finishes either way; both clear Sending so CheckSend can dequeue the next
    /// frame.
    /// </summary>
    public event EventHandler<Dnp3AppApduEvent>     SendComplete;
    public event EventHandler<Dnp3AppApduEvent>     SendFailure;

    /// <summary>
    /// Receive events are forwarded unchanged from whichever channel raised them.
    /// </summary>
    public event EventHandler<Dnp3AppApduEvent>     ReceiveResponse;
    public event EventHandler<Dnp3AppApduEvent>     ReceiveFinalResponse;
    public event EventHandler<Dnp3AppApduEvent>     ReceiveRequest;
    public event EventHandler<Dnp3AppTimeoutEvent>  ResponseTimeout;
    /// <summary>
    /// Re-raised from AuthenticationStatistics, with this object as the sender.
    /// </summary>
    public event EventHandler<ProtocolStatisticsNotification>   StatisticsAdjust;
    #endregion Public Events

    #region Public Properties
    /// <summary>
    /// Copied from the data-link options; it picks RtuId and decides how key states are reset when
    /// a session key expires.
    /// </summary>
    private StationType StationType {
      get;
      set;
    }
    /// <summary>
    /// Destination address for a primary station and source address otherwise, truncated to ushort;
    /// key states are looked up under this id.
    /// </summary>
    private ushort       RtuId {
      get;
      set;
    }
    public Dnp3ApplicationOptions AppOptions {
      get;
      set;
    }
    public Dnp3ApplicationParameters AppParameters {
      get;
      set;
    }
    public Dnp3SecureAuthenticationState AuthenticationState {
      get;
      set;
    }
    public Dnp3KeyStates AuthenticationKeyState {
      get;
      set;
    }
    public DnpSecureAuthenticationOptions AuthenticationOptions {
      get;
      set;
    }
    /// <summary>
    /// One instance is shared by both channels, so their counts add into the same totals.
    /// </summary>
    private Dnp3SaStatistics AuthenticationStatistics {
      get;
      set;
    }
    /// <summary>
    /// Shared by both channels; its SessionTimerElapsed event only sets SessionKeyTimerElapsed.
    /// </summary>
    private Dnp3AppSaKeyExchange AuthenticationKeyExchange {
      get;
      set;
    }

    /// <summary>
    /// Created with StationType == Secondary as its fifth argument, while UnsolicitedChannel always
    /// gets true there.
    /// </summary>
    private Dnp3AppSaV2Channel SolicitedChannel {
      get;
      set;
    }
    private Dnp3AppSaV2Channel UnsolicitedChannel {
      get;
      set;
    }
    /// <summary>
    /// Set by the key exchange timer and consumed by CheckKeyExchangeTimer, so key expiry takes
    /// effect at the next idle point and not on the timer's callback.
    /// </summary>
    private bool SessionKeyTimerElapsed {
      get;
      set;
    }
    /// <summary>
    /// True from the moment a frame is raised for sending until SendComplete or SendFailure; while
    /// true, CheckSend dequeues nothing.
    /// </summary>
    private bool Sending {
      get;
      set;
    }
    /// <summary>
    /// FIFO of non-authentication frames waiting to be sent; every Enqueue and Dequeue runs under a
    /// lock on the queue itself.
    /// </summary>
    private Queue<Dnp3AppApduEvent> SendQueue {
      get;
      set;
    }
    /// <summary>
    /// The frame CheckSend last dequeued; the ConfirmResponse handlers report this frame as
    /// completed, not the event they receive.
    /// </summary>
    private Dnp3AppApduEvent SendEvent {
      get;
      set;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Statistics and key exchange must exist before the channels, which take them as constructor
    /// arguments, and SendQueue and both channels must exist before the closing Reset call, which
    /// uses them.
    /// </summary>
    public Dnp3AppSaV2(Dnp3DataLinkOptions dlOptions, Dnp3ApplicationOptions appOptions, Dnp3ApplicationParameters appParameters,
                                  DnpSecureAuthenticationOptions authenticationOptions, Dnp3KeyStates authenticationKeyState, Dnp3SecureAuthenticationState authenticationState) {
      StationType                 = dlOptions.StationType;
      RtuId                       = (ushort)(StationType == Protocols.Iec.StationType.Primary ? dlOptions.DestinationAddress : dlOptions.SourceAddress);
      AppOptions                  = appOptions;
      AppParameters               = appParameters;
      AuthenticationState         = authenticationState;
      AuthenticationKeyState      = authenticationKeyState;
      AuthenticationOptions       = authenticationOptions;

      AuthenticationStatistics    = new Dnp3SaStatistics();
      AuthenticationStatistics.StatisticsAdjust += RaiseStatisticsAdjust;
      // SessionKeyInterval is scaled by 1000 before it is passed on, so an interval of 900 becomes
      // 900000.
      AuthenticationKeyExchange   = new Dnp3AppSaKeyExchange(AuthenticationOptions.SessionKeyInterval * 1000, AuthenticationOptions.SessionKeyChangeCount);
      AuthenticationKeyExchange.SessionTimerElapsed += AuthenticationKeyExchange_SessionTimerElapsed;

      SendQueue                   = new Queue<Dnp3AppApduEvent>();
      // Both channels receive the same key exchange, key state, options and authentication state
      // objects, so a key state change made through one is seen by the other.
      SolicitedChannel            = new Dnp3AppSaV2Channel(StationType, RtuId, AppOptions, AppParameters,
        StationType == Protocols.Iec.StationType.Secondary, AuthenticationStatistics, AuthenticationKeyExchange,
        AuthenticationKeyState, AuthenticationOptions, AuthenticationState);
      SolicitedChannel.StateChanged  += SolicitedChannel_StateChanged;
      SolicitedChannel.SendQueue     += SolicitedChannel_SendQueue;
      SolicitedChannel.SendSuccess   += SolicitedChannel_SendSuccess;
      SolicitedChannel.SendFailure   += SolicitedChannel_SendFailure;
      SolicitedChannel.FinalResponse += SolicitedChannel_FinalResponse;
      SolicitedChannel.Response      += SolicitedChannel_Response;
      SolicitedChannel.ResponseTimeout += SolicitedChannel_ResponseTimeout;
      SolicitedChannel.ConfirmResponse += SolicitedChannel_ConfirmResponse;
      SolicitedChannel.Request       += SolicitedChannel_Request;

      UnsolicitedChannel              = new Dnp3AppSaV2Channel(StationType, RtuId, AppOptions, AppParameters,
        true, AuthenticationStatistics, AuthenticationKeyExchange,
        AuthenticationKeyState, AuthenticationOptions, AuthenticationState);
      UnsolicitedChannel.StateChanged += UnsolicitedChannel_StateChanged;
      UnsolicitedChannel.SendQueue   += UnsolicitedChannel_SendQueue;
      UnsolicitedChannel.SendSuccess += UnsolicitedChannel_SendSuccess;
      UnsolicitedChannel.SendFailure += UnsolicitedChannel_SendFailure;
      UnsolicitedChannel.FinalResponse += UnsolicitedChannel_FinalResponse;
      UnsolicitedChannel.Response      += UnsolicitedChannel_Response;
      UnsolicitedChannel.ResponseTimeout += UnsolicitedChannel_ResponseTimeout;
      UnsolicitedChannel.ConfirmResponse += UnsolicitedChannel_ConfirmResponse;
      UnsolicitedChannel.Request       += UnsolicitedChannel_Request;

      Reset();
    }

    /// <summary>
    /// The UNS bit picks the channel; the destination id is always the stored RtuId, whatever the
    /// apdu holds.
    /// </summary>
    public void Send(DLFunction dlFunction, Dnp3AppApdu apdu, int numRetries, object context) {
      if (apdu.ApplicationControl.Uns) {
        UnsolicitedChannel.Send(dlFunction, RtuId, apdu, numRetries, context);
      }
      else {
        SolicitedChannel.Send(dlFunction, RtuId, apdu, numRetries, context);
      }
    }

    public void SendConfirm(Dnp3AppApdu apdu) {
      if (apdu.ApplicationControl.Uns) {
        UnsolicitedChannel.SendConfirm(RtuId, apdu);
      }
      else {
        SolicitedChannel.SendConfirm(RtuId, apdu);
      }
    }

    /// <summary>
    /// The apdu is classified against the RtuId read from the transport's data link, and the
    /// resulting event is given to the channel together with the apdu.
    /// </summary>
    public void OnSendSuccess(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context) {
      if (apdu.ApplicationControl.Uns) {
        UnsolicitedChannel.OnSendSuccess(apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
      }
      else {
        SolicitedChannel.OnSendSuccess  (apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
      }
    }

    /// <summary>
    /// Unlike OnSendSuccess, the key state lookup during classification here uses the stored RtuId.
    /// </summary>
    public void OnSendFailure(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context) {
      if (apdu.ApplicationControl.Uns) {
        UnsolicitedChannel.OnSendFailure(apdu, transport, ParseApplicationMessage(RtuId, apdu), startTime, endTime, context);
      }
      else {
        SolicitedChannel.OnSendFailure  (apdu, transport, ParseApplicationMessage(RtuId, apdu), startTime, endTime, context);
      }
    }

    public void OnConfirm(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context) {
    }

    /// <summary>
    /// Only responses without the UNS bit are handled; an unsolicited apdu reaching this method is
    /// ignored.
    /// </summary>
    public void OnResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context) {
      if (!apdu.ApplicationControl.Uns) {
        SolicitedChannel.OnResponse(apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
      }
    }

    /// <summary>
    /// The solicited channel is passed along so the unsolicited channel can work with its state
    /// while processing the response.
    /// </summary>
    public void OnUnsolicitedResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context) {
      if (apdu.ApplicationControl.Uns) {
        UnsolicitedChannel.OnUnsolResponse(SolicitedChannel, apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
      }
    }

    /// <summary>
    /// Only single-fragment requests, with both FIR and FIN set, reach a channel; any other
    /// fragment is dropped here.
    /// </summary>
    public void OnRequest(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context) {
      if (apdu.ApplicationControl.Fir && apdu.ApplicationControl.Fin) {
        if (apdu.ApplicationControl.Uns) {
          UnsolicitedChannel.OnRequest(apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
        }
        else {
          SolicitedChannel.OnRequest  (apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
        }
      }
    }

    /// <summary>
    /// Nothing happens unless the solicited channel is idle. Key expiry is checked before the
    /// channel's OnIdle so the channel already sees the NotInit key status this may set.
    /// </summary>
    public void OnIdle() {
      if (SolicitedChannel.IsIdle()) {
        CheckKeyExchangeTimer(RtuId);
        CheckKeyExchangeCounter(RtuId);
        SolicitedChannel.OnIdle(RtuId);
      }
    }

    /// <summary>
    /// No parameters are accepted; every call returns false.
    /// </summary>
    public bool SetParameter(string parameter, object value) {
      return false;
    }

    /// <summary>
    /// Drops all queued frames, then returns authentication state, keys (NotInit, with a key size
    /// taken from the key wrap algorithm), both channels, key exchange and statistics to their
    /// start.
    /// </summary>
    public void Reset() {
      SendQueue.Clear();

      AuthenticationState.Reset();
      AuthenticationKeyState.Reset(UpdateKeyStatus.NotInit, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
      SolicitedChannel.Reset();
      UnsolicitedChannel.Reset();
      AuthenticationKeyExchange.Reset();
      AuthenticationStatistics.Reset();
      // Applied after the statistics reset; it copies the threshold of entry 10 of
      // ProtocolStatistics.
      AuthenticationStatistics.MaxErrorMessagesSent = AuthenticationOptions.ProtocolStatistics[10].Threshold;
    }

    public void Close() {
      SolicitedChannel.Close();
      UnsolicitedChannel.Close();
    }
    #endregion

    #region Private Methods
    #region Event Handlers
    /// <summary>
    /// Only records the expiry; the key reset happens later in CheckKeyExchangeTimer, called from
    /// OnIdle.
    /// </summary>
    private void AuthenticationKeyExchange_SessionTimerElapsed(object sender, EventArgs e) {
      SessionKeyTimerElapsed = true;
    }

    /// <summary>
    /// A channel becoming idle is the point at which a waiting frame may be started.
    /// </summary>
    private void SolicitedChannel_StateChanged(object sender, EventArgs e) {
      if (SolicitedChannel.IsIdle()) {
        CheckSend();
      }
    }

    private void SolicitedChannel_SendQueue(object sender, Dnp3AppApduEvent e) {
      QueueFrame(e);
    }

    /// <summary>
    /// RaiseSendComplete clears Sending first, so the following CheckSend can start the next queued
    /// frame.
    /// </summary>
    private void SolicitedChannel_SendSuccess(object sender, Dnp3AppApduEvent e) {
      RaiseSendComplete(e);
      CheckSend();
    }

    /// <summary>
    /// Failure frees the sender just as success does, so the queue keeps draining after a failed
    /// frame.
    /// </summary>
    private void SolicitedChannel_SendFailure(object sender, Dnp3AppApduEvent e) {
      ApplicationDnp3 application = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
      RaiseSendFailure(e);
      CheckSend();
    }

    private void SolicitedChannel_ResponseTimeout(object sender, Dnp3AppTimeoutEvent e) {
      RaiseResponseTimeout(e);
    }

    private void SolicitedChannel_Request(object sender, Dnp3AppApduEvent e) {
      RaiseReceiveRequest(e);
    }

    private void SolicitedChannel_FinalResponse(object sender, Dnp3AppApduEvent e) {
      RaiseReceiveFinalResponse(e);
    }

    private void SolicitedChannel_Response(object sender, Dnp3AppApduEvent e) {
      RaiseReceiveResponse(e);
    }

    /// <summary>
    /// The confirmed frame is taken to be the last one dequeued (SendEvent), which is then reported
    /// through the normal success path.
    /// </summary>
    private void SolicitedChannel_ConfirmResponse(object sender, Dnp3AppApduEvent e) {
      ApplicationDnp3 application = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
      SolicitedChannel_SendSuccess(sender, SendEvent);
    }

    private void UnsolicitedChannel_StateChanged(object sender, EventArgs e) {
      if (UnsolicitedChannel.IsIdle()) {
        CheckSend();
      }
    }

    private void UnsolicitedChannel_SendQueue(object sender, Dnp3AppApduEvent e) {
      QueueFrame(e);
    }

    private void UnsolicitedChannel_SendSuccess(object sender, Dnp3AppApduEvent e) {
      RaiseSendComplete(e);
      CheckSend();
    }

    private void UnsolicitedChannel_SendFailure(object sender, Dnp3AppApduEvent e) {
      ApplicationDnp3 application = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
      RaiseSendFailure(e);
      CheckSend();
    }

    private void UnsolicitedChannel_ResponseTimeout(object sender, Dnp3AppTimeoutEvent e) {
      RaiseResponseTimeout(e);
    }

    private void UnsolicitedChannel_Request(object sender, Dnp3AppApduEvent e) {
      RaiseReceiveRequest(e);
    }

    private void UnsolicitedChannel_FinalResponse(object sender, Dnp3AppApduEvent e) {
      RaiseReceiveFinalResponse(e);
    }

    private void UnsolicitedChannel_Response(object sender, Dnp3AppApduEvent e) {
      RaiseReceiveResponse(e);
    }

    /// <summary>
    /// This reuses the solicited success handler, which does the same as the unsolicited one: clear
    /// Sending, raise SendComplete with SendEvent and try the next frame.
    /// </summary>
    private void UnsolicitedChannel_ConfirmResponse(object sender, Dnp3AppApduEvent e) {
      ApplicationDnp3 application = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
      SolicitedChannel_SendSuccess(sender, SendEvent);
    }
    #endregion Event Handlers

    /// <summary>
    /// Maps the function code and the objects to the state event the channel acts on.
    /// Authentication request and response codes return the object result as is, and the other
    /// named groups decide below. Every code not listed in the switch also ends at the optional
    /// function code check.
    /// </summary>
    private Dnp3AppSaV2StateEvent ParseApplicationMessage(ushort rtuId, Dnp3AppApdu apdu) {
      Dnp3AppSaV2StateEvent dnpAppEvent;

      switch (apdu.ApplicationFunction) {
        case APFunction.AuthenticationRequest:
        case APFunction.AuthenticationResponse:
          return ParseApplicationGroups(rtuId, apdu.ApplicationObjects);

        case APFunction.Write:
        case APFunction.Select:
        case APFunction.Operate:
        case APFunction.Direct:
        case APFunction.DirectNA:
        case APFunction.ColdRestart:
        case APFunction.WarmRestart:
        case APFunction.InitApplication:
        case APFunction.StartApplication:
        case APFunction.StopApplication:
        case APFunction.SaveConfiguration:
        case APFunction.EnableUnsolicited:
        case APFunction.DisableUnsolicited:
        case APFunction.RecordTime:
        case APFunction.FileAuthenticate:
          // For example, a Write with an empty object list gets Null from ParseApplicationGroups,
          // which becomes CriticalAsdu, so the channel treats it as needing authentication.
          dnpAppEvent = ParseApplicationGroups(rtuId, apdu.ApplicationObjects);
          switch (dnpAppEvent) {
            case Dnp3AppSaV2StateEvent.None:
            case Dnp3AppSaV2StateEvent.Null:
              dnpAppEvent = Dnp3AppSaV2StateEvent.CriticalAsdu;
              break;
          }
          return dnpAppEvent;

        case APFunction.Unsolicited:
          dnpAppEvent = ParseApplicationGroups(rtuId, apdu.ApplicationObjects);
          switch (dnpAppEvent) {
            case Dnp3AppSaV2StateEvent.None:
            case Dnp3AppSaV2StateEvent.Null:
              dnpAppEvent = Dnp3AppSaV2StateEvent.UnsolicitedNonCriticalAsdu;
              break;
          }
          // A plain unsolicited message counts as critical only when Unsolicited is one of the
          // configured optional function codes.
          if (dnpAppEvent == Dnp3AppSaV2StateEvent.UnsolicitedNonCriticalAsdu && AuthenticationOptions.OptionalFunctionCodes.Contains(apdu.ApplicationFunction)) {
            return Dnp3AppSaV2StateEvent.UnsolicitedCriticalAsdu;
          }
          else {
            return dnpAppEvent;
          }

        case APFunction.Response:
          // An authentication object found in a response is returned; a response with none falls
          // through to the optional function code check.
          dnpAppEvent = ParseApplicationGroups(rtuId, apdu.ApplicationObjects);
          switch (dnpAppEvent) {
            case Dnp3AppSaV2StateEvent.None:
            case Dnp3AppSaV2StateEvent.Null:
              break;
            default:
              return dnpAppEvent;
          }
          break;

        // These codes have no fixed handling and are critical only if configured as optional
        // function codes.
        case APFunction.Freeze:
        case APFunction.FreezeNA:
        case APFunction.FreezeReset:
        case APFunction.FreezeResetNA:
        case APFunction.FreezeTime:
        case APFunction.FreezeTimeNA:
        case APFunction.InitData:
        case APFunction.AssignClass:
        case APFunction.TimeDelay:
        case APFunction.FileOpen:
        case APFunction.FileClose:
        case APFunction.FileDelete:
        case APFunction.FileInfo:
        case APFunction.FileAbort:
        case APFunction.ActivateConfiguration:
          break;
      }
      // Any function code listed in OptionalFunctionCodes is treated as critical unless its
      // objects already yield an authentication event.
      if (AuthenticationOptions.OptionalFunctionCodes.Contains(apdu.ApplicationFunction)) {
        dnpAppEvent = ParseApplicationGroups(rtuId, apdu.ApplicationObjects);
        switch (dnpAppEvent) {
          case Dnp3AppSaV2StateEvent.None:
          case Dnp3AppSaV2StateEvent.Null:
            dnpAppEvent = Dnp3AppSaV2StateEvent.CriticalAsdu;
            break;
        }
        return dnpAppEvent;
      }
      // None tells the channel the message needs no authentication.
      return Dnp3AppSaV2StateEvent.None;
    }

    /// <summary>
    /// A null collection gives None and an empty one gives Null. Otherwise objects are scanned in
    /// order, and the first group-120 object whose variation is handled decides from its first
    /// point. Objects of other groups are skipped, and if nothing decides, the result is None.
    /// </summary>
    private Dnp3AppSaV2StateEvent ParseApplicationGroups(ushort rtuId, DnpApplicationGroupCollection applicationObjects) {
      DnpAuthentication auth;
      Dnp3KeyState keyState;

      if (applicationObjects != null) {
        if (applicationObjects.Count == 0) {
          return Dnp3AppSaV2StateEvent.Null;
        }
        foreach (DnpAPObject apObj in applicationObjects) {
          if (apObj.GroupType == APObjectType.Authentication) {
            foreach (AsePointData pointData in apObj.PointDataVector) {
              auth = pointData.PointAuthentication;
              switch ((APObj120Var)apObj.Variation) {
                case APObj120Var.Challenge:
                  // User number 0 is accepted without a key lookup; any other user needs a stored
                  // key state with status OK for this rtuId.
                  if (auth.UserNumber == 0) {
                    return Dnp3AppSaV2StateEvent.ChallengeOk;
                  }
                  else {
                    keyState = AuthenticationKeyState.GetKeyState(rtuId, auth.UserNumber);
                    if (keyState == null) {
                      return Dnp3AppSaV2StateEvent.ChallengeInvalid;
                    }
                    else {
                      return keyState.KeyStatus == UpdateKeyStatus.OK ? Dnp3AppSaV2StateEvent.ChallengeOk : Dnp3AppSaV2StateEvent.ChallengeInvalid;
                    }
                  }

                case APObj120Var.Reply:
                  return auth.AuthenticationValid ? Dnp3AppSaV2StateEvent.ReplyOk : Dnp3AppSaV2StateEvent.ReplyInvalid;

                case APObj120Var.SessionRequest:
                  return Dnp3AppSaV2StateEvent.KeyStatusRequest;

                case APObj120Var.SessionStatus:
                  // A reported status of OK with no stored key state is invalid. A stored status
                  // of NotInit is accepted without checking AuthenticationValid, and otherwise
                  // AuthenticationValid decides.
                  if (auth.KeyStatus == UpdateKeyStatus.OK) {
                    keyState = AuthenticationKeyState.GetKeyState(rtuId, auth.UserNumber);
                    if (keyState == null) {
                      return Dnp3AppSaV2StateEvent.KeyStatusInvalid;
                    }
                    else if (keyState.KeyStatus == UpdateKeyStatus.NotInit) {
                      return Dnp3AppSaV2StateEvent.KeyStatusOk;
                    }
                    else {
                      return auth.AuthenticationValid ? Dnp3AppSaV2StateEvent.KeyStatusOk : Dnp3AppSaV2StateEvent.KeyStatusInvalid;
                    }
                  }
                  else {
                    return Dnp3AppSaV2StateEvent.KeyStatusNotOk;
                  }

                case APObj120Var.ChangeSessionKey:
                  return auth.AuthenticationValid ? Dnp3AppSaV2StateEvent.KeyChangeOk : Dnp3AppSaV2StateEvent.KeyChangeInvalid;

                case APObj120Var.Mac:
                  return auth.AuthenticationValid ? Dnp3AppSaV2StateEvent.AggressiveOk : Dnp3AppSaV2StateEvent.AggressiveInvalid;

                case APObj120Var.Error:
                  // A reason value of 1 maps to AuthError; every other reason maps to Error.
                  return auth.Reason == 1 ? Dnp3AppSaV2StateEvent.AuthError : Dnp3AppSaV2StateEvent.Error;
              }
            }
          }
        }
      }
      return Dnp3AppSaV2StateEvent.None;
    }

    private int NumberRetries(Dnp3AppApdu apdu) {
      return 0;
    }

    /// <summary>
    /// Authentication requests (including NA) and responses are raised at once, without the queue
    /// and without checking Sending, although raising them still sets Sending. All other frames
    /// wait in SendQueue.
    /// </summary>
    private void QueueFrame(Dnp3AppApduEvent e) {
      switch (e.Apdu.ApplicationFunction) {
        case APFunction.AuthenticationRequest:
        case APFunction.AuthenticationRequestNA:
          RaiseSendRequest(e);
          break;
        case APFunction.AuthenticationResponse:
          RaiseSendResponse(e);
          break;
        default:
          lock (SendQueue) {
            SendQueue.Enqueue(e);
          }
          CheckSend();
          break;
      }
    }

    /// <summary>
    /// A frame is sent only when the solicited channel is idle (or TestNoKeyChange is set) and no
    /// send is outstanding. At most one frame is dequeued per call, and true means one was raised.
    /// For example, with [Read, Response] queued, the first call raises SendRequest for Read, and a
    /// second call returns false until SendComplete clears Sending.
    /// </summary>
    private bool CheckSend() {
      Dnp3AppApduEvent apduEvent;

      if (SolicitedChannel.IsIdle() || AuthenticationOptions.TestNoKeyChange) {
        if (!Sending) {
          apduEvent = null;
          lock (SendQueue) {
            if (SendQueue.Count > 0) {
              apduEvent = SendQueue.Dequeue();
            }
          }
          if (apduEvent != null) {
            SendEvent = apduEvent;
            // Response, Unsolicited and AuthenticationResponse go out as responses; every other
            // function code goes out as a request.
            switch (apduEvent.Apdu.ApplicationFunction) {
              case APFunction.Response:
              case APFunction.Unsolicited:
              case APFunction.AuthenticationResponse:
                return RaiseSendResponse(apduEvent);
              default:
                return RaiseSendRequest(apduEvent);
            }
          }
        }
      }
      return false;
    }

    private void CheckKeyExchangeCounter(ushort rtuId) {
      // When the key change count is reached, a secondary station resets every key state to
      // NotInit, while a primary marks only the configured user for this rtuId as NotInit.
      if (AuthenticationKeyExchange.CheckSessionKeyCounter()) {
        switch (StationType) {
          case Protocols.Iec.StationType.Secondary:
            AuthenticationKeyState.Reset(UpdateKeyStatus.NotInit, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
            break;
          case Protocols.Iec.StationType.Primary:
            AuthenticationKeyState.SetKeyState(rtuId, AuthenticationOptions.User, UpdateKeyStatus.NotInit);
            break;
        }
      }
    }

    private void CheckKeyExchangeTimer(ushort rtuId) {
      if (SessionKeyTimerElapsed) {
        // The flag is cleared first, so one timer expiry leads to exactly one key reset.
        SessionKeyTimerElapsed = false;
        switch (StationType) {
          case Protocols.Iec.StationType.Secondary:
            AuthenticationKeyState.Reset(UpdateKeyStatus.NotInit, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
            break;
          case Protocols.Iec.StationType.Primary:
            AuthenticationKeyState.SetKeyState(rtuId, AuthenticationOptions.User, UpdateKeyStatus.NotInit);
            break;
        }
      }
    }

    /// <summary>
    /// Sending is set before the handlers run, so a completion reported synchronously from inside a
    /// handler clears it and is not overwritten afterwards. The method returns true even when
    /// nobody subscribes.
    /// </summary>
    private bool RaiseSendRequest(Dnp3AppApduEvent apduEvent) {
      Sending = true;
      if (SendRequest != null) {
        SendRequest(this, apduEvent);
      }
      return true;
    }

    private bool RaiseSendResponse(Dnp3AppApduEvent apduEvent) {
      Sending = true;
      if (SendResponse != null) {
        SendResponse(this, apduEvent);
      }
      return true;
    }

    /// <summary>
    /// Sending is cleared before the handlers run, so a handler may start another send right away.
    /// </summary>
    private void RaiseSendComplete(Dnp3AppApduEvent apduEvent) {
      Sending = false;
      if (SendComplete != null) {
        SendComplete(this, apduEvent);
      }
    }

    private void RaiseSendFailure(Dnp3AppApduEvent apduEvent) {
      Sending = false;
      if (SendFailure != null) {
        SendFailure(this, apduEvent);
      }
    }

    private void RaiseReceiveResponse(Dnp3AppApduEvent apduEvent) {
      if (ReceiveResponse != null) {
        ReceiveResponse(this, apduEvent);
      }
    }

    private void RaiseReceiveFinalResponse(Dnp3AppApduEvent apduEvent) {
      if (ReceiveFinalResponse != null) {
        ReceiveFinalResponse(this, apduEvent);
      }
    }

    private void RaiseReceiveRequest(Dnp3AppApduEvent apduEvent) {
      if (ReceiveRequest != null) {
        ReceiveRequest(this, apduEvent);
      }
    }

    private void RaiseResponseTimeout(Dnp3AppTimeoutEvent apduEvent) {
      if (ResponseTimeout != null) {
        ResponseTimeout(this, apduEvent);
      }
    }

    private void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e) {
      if (StatisticsAdjust != null) {
        StatisticsAdjust(this, e);
      }
    }

    #endregion Private Methods
  }
}
