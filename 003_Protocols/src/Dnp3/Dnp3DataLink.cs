/*
 * Implements a DNP3-style data link layer on top of an IEC frame layer: it builds link headers (a
 * control byte, then destination and source addresses) in front of user data, parses them back out
 * of received frames, and routes each frame by address and by its PRM bit. Frames with PRM set go
 * to the secondary-station state object and frames without it go to the primary-station state
 * object. Those states then call back into the public Send*, Is*, timer, retry and FCB methods
 * here. SendAsynchState, the FCB/FCV flags and Options.DestinationAddress are shared between those
 * paths. In Monitor mode no frames are sent and traffic is only parsed and reported.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using BaseData;
using Protocols.Communication;
using Protocols.Iec;
using BaseData.Iec101;
using FrameType = Protocols.Iec.FrameType;

namespace Protocols.Dnp3
{
  public class Dnp3DataLink : IecDataLink
  {
    #region Properties
    public Dnp3DataLinkOptions Options { get; set; }
    /// <summary>
    /// Function code put in acknowledgements built by SendAck; starts as RspAck and can be replaced
    /// through the "DLSecondaryAckFunction" parameter.
    /// </summary>
    private BaseData.Iec101.DLFunction RspAck { get; set; }
    /// <summary>
    /// When set and not in Monitor mode, frames addressed to other stations are still passed up
    /// through RaiseReceiveComplete, without touching the state machines.
    /// </summary>
    private bool ReceiveAllDestinationAddress { get; set; }
    #endregion


    #region State Based Properties
    /// <summary>
    /// Current primary (requesting) and secondary (responding) link states; both are shared
    /// singleton instances swapped by ChangeState, SetParameter, Init and the timeout path.
    /// </summary>
    private PrimaryStateBase PrimaryStationState { get; set; }
    private SecondaryStateBase SecondaryStationState { get; set; }
    #endregion


    #region Confirmed User Data Properties
    /// <summary>
    /// Payload and context held by SetDelayedConfirmedUserData so that SendDelayedConfirmedUserData
    /// can transmit them later; both are unset until the first Set call.
    /// </summary>
    private ProtocolDataCollection DelayedConfirmData { get; set; }
    private AsynchState DelayedAsynchState { get; set; }
    #endregion


    #region Thread Properties
    /// <summary>
    /// Guards state-object calls and SendAsynchState updates. It is a different object from the
    /// base LockObject that SendFrame takes.
    /// </summary>
    private object Lock { get; set; }
    #endregion


    #region Constructors
    public Dnp3DataLink()
    {
      // Both link states start in their not-reset state, so a reset-link exchange is expected
      // before confirmed traffic.
      Options = new Dnp3DataLinkOptions();
      RspAck = BaseData.Iec101.DLFunction.RspAck;
      PrimaryStationState = PrimaryStateNotResetIdle.Instance;
      SecondaryStationState = SecondaryStateNotReset.Instance;
      Lock = new object();
    }


    public Dnp3DataLink(Dnp3DataLinkOptions options)
      : this()
    {
      // this() runs first, so the states and the RspAck default are set before the supplied
      // options replace the default ones.
      Options = options;
    }
    #endregion


    #region Interface Methods
    public override bool ConnectProtocol(IProtocolInterface protocol)
    {
      // The frame layer is given the monitor flag too, so it can run in listen-only mode.
      return ConnectPort(new IecFrameType3(Options.Monitor), protocol);
    }
    #endregion


    #region Virtual Methods
    public override bool SetParameter(string parameter, object value)
    {
      // Each known parameter unboxes value to the type it expects, so a wrong type throws
      // InvalidCastException and a null value throws NullReferenceException, not a false result.
      switch (parameter)
      {
      case "DLMasterState":
        // true puts the primary station straight into reset-idle, skipping the reset-link
        // exchange; false returns it to not-reset.
        if ((bool)value)
          PrimaryStationState = PrimaryStateResetIdle.Instance;
        else
          PrimaryStationState = PrimaryStateNotResetIdle.Instance;
        break;

      case "DLSecondaryState":
        if ((bool)value)
          SecondaryStationState = SecondaryStateIdle.Instance;
        else
          SecondaryStationState = SecondaryStateNotReset.Instance;
        break;

      case "DLMasterNextFCV":
        MasterStationNextFcv = (bool)value;
        break;

      case "DLMasterNextFCB":
        MasterStationNextFcb = (bool)value;
        break;

      case "DLMasterNextNoNackResponse":
        MasterStationNextNoNackResponse = (bool)value;
        break;

      case "DLMasterNextNoAckResponse":
        MasterStationNextNoAckResponse = (bool)value;
        break;

      case "DLMasterNextNoAckFunction":
        // The DLFunction value is cast to its byte code and wrapped in a control object; IsSendAck
        // later compares its Function and Prm with the received frame.
        MasterStationNextNoAckFunction = new IecDLControl((byte)(BaseData.Iec101.DLFunction)value);
        break;

      case "DLMasterAllowBadFunction":
        MasterStationAllowBadFunction = (bool)value;
        break;

      case "DLSecondaryAckFunction":
        RspAck = (BaseData.Iec101.DLFunction)value;
        break;

      case "DLSecondaryBadDestinationAddressResponse":
        SecondaryBadDestinationAddressResponse = (bool)value;
        break;

      case "DLReceiveAllDestinationAddress":
        ReceiveAllDestinationAddress = (bool)value;
        break;

      default:
        // Unknown parameters go to the frame layer. The result is false when no frame layer is
        // connected.
        return IecFrameType != null && IecFrameType.SetParameter(parameter, value);
      }

      return true;
    }


    /// <summary>
    /// A closed link loses its reset status on both sides, so the next session must reset again; an
    /// open re-init keeps the current states.
    /// </summary>
    public override void Init(bool closed)
    {
      if (closed)
      {
        PrimaryStationState = PrimaryStateNotResetIdle.Instance;
        SecondaryStationState = SecondaryStateNotReset.Instance;
      }

      base.Init(closed);
    }


    /// <summary>
    /// Starts a primary-station request by picking the primary-state handler for the link function.
    /// In Monitor mode nothing is sent and true is still returned. Unknown functions return false
    /// unless MasterStationAllowBadFunction is set.
    /// </summary>
    public bool Send(BaseData.Iec101.DLFunction dlFunction, ProtocolDataCollection userData, object context)
    {
      // With RequestDLConfirms enabled, every plain user-data request is promoted to confirmed
      // user data before the switch.
      if (Options.RequestDLConfirms && dlFunction == BaseData.Iec101.DLFunction.ReqUserData)
        dlFunction = BaseData.Iec101.DLFunction.ReqUserDataConfirm;

      if (!Options.Monitor)
        lock (Lock)
        {
          // The new state records the payload, its item count (0 for null) and the caller context;
          // later completion and timer events carry it back.
          SendAsynchState = new AsynchState(userData, userData == null ? 0 : userData.Count, context);

          switch (dlFunction)
          {
          case BaseData.Iec101.DLFunction.ReqResetLink:
            return PrimaryStationState.SendResetLink(this, SendAsynchState);

          case BaseData.Iec101.DLFunction.ReqTest:
            return PrimaryStationState.SendTestLink(this, SendAsynchState);

          case BaseData.Iec101.DLFunction.ReqUserData:
            return PrimaryStationState.SendUnconfirmed(this, userData, SendAsynchState);

          case BaseData.Iec101.DLFunction.ReqUserDataConfirm:
            return PrimaryStationState.SendConfirmed(this, userData, SendAsynchState);

          case BaseData.Iec101.DLFunction.ReqLinkStatus:
            return PrimaryStationState.SendLinkStatus(this, SendAsynchState);

          default:
            if (MasterStationAllowBadFunction)
            {
              // Functions without a handler are sent anyway with a control object built from the
              // raw function code; after handing it to the state, the method returns true.
              var dlControl = new IecDLControl(true, true, true, false, dlFunction);

              PrimaryStationState.SendBadFunction(this, dlControl, userData, SendAsynchState);
            }
            else
              return false;
            break;
          }
        }

      return true;
    }            
 

    /// <summary>
    /// Sends user data to the given address (typically a broadcast address) directly through
    /// SendFrame, without the primary state machine, timer or retries. Only ReqUserData and
    /// ReqUserDataConfirm are accepted; other functions return false.
    /// </summary>
    public bool Broadcast(ushort address, BaseData.Iec101.DLFunction dlFunction, ProtocolDataCollection userData, object context)
    {
      if (Options.RequestDLConfirms && dlFunction == BaseData.Iec101.DLFunction.ReqUserData)
        dlFunction = BaseData.Iec101.DLFunction.ReqUserDataConfirm;

      // SendAsynchState is replaced here even when the function is then rejected and nothing is
      // sent.
      SendAsynchState = new AsynchState(userData, userData == null ? 0 : userData.Count, context);

      ProtocolDataCollection   dataCollection;
      switch (dlFunction)
      {
      case BaseData.Iec101.DLFunction.ReqUserData:
        dataCollection = BuildDataLink(address, new IecDLControl(GetDirection(Options), true, false, false, BaseData.Iec101.DLFunction.ReqUserData), userData);
        break;

      case BaseData.Iec101.DLFunction.ReqUserDataConfirm:
        dataCollection = BuildDataLink(address, new IecDLControl(GetDirection(Options), true, true, false, BaseData.Iec101.DLFunction.ReqUserDataConfirm), userData);
        break;

      default:
        return false;
      }

      lock (Lock)
        return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, SendAsynchState);
    }


    /// <summary>
    /// Handles a frame from the frame layer. It drops non-variable frames with a FrameError and
    /// filters by destination address. It then passes primary requests to the secondary state and
    /// secondary responses to the primary state, and raises upper-layer events only when the state
    /// handler accepts the frame.
    /// </summary>
    internal override void OnReceiveComplete(object sender, ProtocolDataEventArgs e)
    {
      var asynchState = e.Context as AsynchState;

      if (asynchState != null)
      {
        var dataCollection = e.ProtocolDataCollection;

        if (dataCollection != null)
        {
          // An unsolicited receive has no pending data, so it gets an empty collection and a fresh
          // inner state; the events below then carry a non-null Context.
          if (asynchState.Data == null)
          {
            asynchState.Data = new ProtocolDataCollection();
            asynchState.Context = new AsynchState(null, 0);
          }

          var userData = new ProtocolDataCollection();

          var frame = e.Message as Frame;

          if (frame.FrameType != FrameType.Variable)
          {
            // Handled keeps the FrameError from being reported twice for the same frame; MoreData
            // = 0 stops the frame layer waiting for more bytes.
            if (!e.Handled)
            {
              e.Handled = true;
              RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frame.FrameData));
              e.MoreData = 0;
            }

            return;
          }

          var dataLinkDnp = ParseDataLink(userData, frame, dataCollection);
          var dlControl = dataLinkDnp.DLControl.Clone() as IecDLControl;
          // Destinations at or above this threshold count as broadcast. With
          // AllowSelfAddressResponse set, 0xFFFC counts as well; without it only 0xFFFD to 0xFFFF
          // do.
          ushort multicastAddress = Options.AllowSelfAddressResponse ? (ushort)0xFFFC : (ushort)0xFFFD;

          if (dataLinkDnp.Destination >= multicastAddress)
          {
            // Broadcast frames go straight up without an acknowledgement or any state change.
            RaiseReceiveComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));
            return;
          }
          else if (dataLinkDnp.Destination != Options.SourceAddress)
          {
            // In Monitor mode, frames for the configured destination are still processed, so both
            // directions of one link can be watched; other foreign frames are ignored.
            if (Options.Monitor)
            {
              if (dataLinkDnp.Destination != Options.DestinationAddress)
                return;
            }
            else
            {
              if (ReceiveAllDestinationAddress)
                RaiseReceiveComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));

              return;
            }
          }

          // The frame is addressed to this station (or watched in Monitor mode), so it is claimed
          // and reported as a Message before dispatch.
          e.Handled = true;
          e.MoreData = 0;

          RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, userData, e.StartTime, e.EndTime, GetMessageDirection(Options, dataLinkDnp.DLControl), dataLinkDnp));

          if (dlControl.Prm)
          {
            // Replies go back to whoever sent the request, unless
            // SecondaryBadDestinationAddressResponse keeps the configured destination fixed.
            if (!SecondaryBadDestinationAddressResponse)
              Options.DestinationAddress = dataLinkDnp.Source;

            switch (dlControl.Function)
            {
            case BaseData.Iec101.DLFunction.ReqResetLink:
              lock (Lock)
                SecondaryStationState.ReceiveResetLink(this, dataLinkDnp, asynchState);
              RaiseRequestReceived(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));
              break;

            case BaseData.Iec101.DLFunction.ReqTest:
              lock (Lock)
                SecondaryStationState.ReceiveTestLink(this, dataLinkDnp, asynchState);
              RaiseRequestReceived(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));
              break;

            case BaseData.Iec101.DLFunction.ReqUserDataConfirm:
              // The break inside the lock leaves the switch, so user data is passed up only when
              // the secondary state accepts it, for example after its FCB check.
              lock (Lock)
                if (!SecondaryStationState.ReceiveConfirmedUserData(this, dataLinkDnp, userData, e.StartTime, e.EndTime, asynchState))
                  break;
              RaiseReceiveComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));
              break;

            case BaseData.Iec101.DLFunction.ReqUserData:
              lock (Lock)
                if (!SecondaryStationState.ReceiveUnconfirmedUserData(this, dataLinkDnp, userData, e.StartTime, e.EndTime, asynchState))
                  break;
              RaiseReceiveComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));
              break;

            case BaseData.Iec101.DLFunction.ReqLinkStatus:
              lock (Lock)
                SecondaryStationState.ReceiveRequestLinkStatus(this, dataLinkDnp, asynchState);
              RaiseRequestReceived(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));
              break;

            default:
              lock (Lock)
                SecondaryStationState.ReceiveNotAllowed(this, dataLinkDnp, asynchState);
              break;
            }
          }

          // Responses (PRM clear) complete a pending primary request. Ack and link-status
          // responses raise ReceiveComplete only when the primary state accepts them; a Nack
          // raises no event here.
          if (!dlControl.Prm)
          {
            switch (dlControl.Function)
            {
            case BaseData.Iec101.DLFunction.RspAck:
              lock (Lock)
                if (!PrimaryStationState.ReceiveAck(this, dataLinkDnp, e.StartTime, e.EndTime, asynchState.Context))
                  return;
              RaiseReceiveComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));
              return;

            case BaseData.Iec101.DLFunction.RspNack:
              lock (Lock)
                PrimaryStationState.ReceiveNack(this, dataLinkDnp, e.StartTime, e.EndTime, asynchState.Context);
              return;

            case BaseData.Iec101.DLFunction.RspLinkStatus:
              lock (Lock)
                if (!PrimaryStationState.ReceiveLinkStatus(this, dataLinkDnp, e.StartTime, e.EndTime, asynchState.Context))
                  return;
              RaiseReceiveComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));
              return;

            default:
              PrimaryStationState.ReceiveNotSupported(this, dataLinkDnp, e.StartTime, e.EndTime, asynchState.Context);
              return;
            }
          }
        }
      }
    }


    /// <summary>
    /// Runs when the frame layer reports that a send has finished or timed out. A timeout drops the
    /// primary station to not-reset. Otherwise the frame just sent is parsed back and passed to the
    /// matching state's OnSendSuccess.
    /// </summary>
    internal override void OnSendComplete(object sender, ProtocolDataEventArgs e)
    {
      var asynchState = e.Context as AsynchState;

      if (asynchState != null)
      {
        if (e.Timeout)
        {
          DisableTimer();

          PrimaryStationState = PrimaryStateNotResetIdle.Instance;
          RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout, "Request Timeout"));
          // The send completes with no data and the trailing flag set, so the caller gets an
          // answer for a request that timed out.
          RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, asynchState.Context, true));
          return;
        }

        var dataCollection = e.ProtocolDataCollection;

        if (dataCollection != null)
        {
          var frame = e.Message as Frame;

          if (frame.FrameType != FrameType.Variable)
          {
            if (!e.Handled)
            {
              e.Handled = true;
              RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frame.FrameData));
            }

            return;
          }

          var userData   = new ProtocolDataCollection();
          var dataLinkDnp = ParseDataLink(userData, frame, dataCollection);

          if (dataLinkDnp != null)
          {
            var dlControl = dataLinkDnp.DLControl;

            ushort multicastAddress = Options.AllowSelfAddressResponse ? (ushort)0xFFFC : (ushort)0xFFFD;

            // Broadcasts are only reported; SendComplete is raised for primary (PRM set)
            // broadcasts because no response will follow.
            if (dataLinkDnp.Destination >= multicastAddress)
            {
              RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, userData, e.StartTime, e.EndTime, GetMessageDirection(Options, dataLinkDnp.DLControl), dataLinkDnp));
              if (dlControl.Prm)
                RaiseSendComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));

              return;
            }
            else if (dataLinkDnp.Source == Options.SourceAddress)
            {
              if (dlControl == null)
              {
                if (!e.Handled)
                {
                  e.Handled = true;
                  RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frame.FrameData));
                }

                return;
              }

              RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, userData, e.StartTime, e.EndTime, GetMessageDirection(Options, dataLinkDnp.DLControl), dataLinkDnp));

              if (dlControl.Prm)
              {
                lock (Lock)
                  if (!PrimaryStationState.OnSendSuccess(this, dataLinkDnp, userData, e.StartTime, e.EndTime, asynchState))
                    return;
                RaiseSendComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, dataLinkDnp, asynchState.Context));
              }

              // A secondary send (an acknowledgement or reply) only updates the secondary state;
              // no SendComplete is raised for it.
              if (!dlControl.Prm)
                lock (Lock)
                  SecondaryStationState.OnSendSuccess(this, dataLinkDnp, userData, e.StartTime, e.EndTime, asynchState);
            }
          }
        }
      }
    }


    /// <summary>
    /// Called when the response timer set by StartTimer expires. The primary state decides whether
    /// to retry (returns false) or to give up, and only giving up raises an empty ReceiveComplete
    /// with the trailing flag set.
    /// </summary>
    internal override void OnTimeout(ProtocolDataEventArgs e)
    {
      RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout, "No Data Link Acknowledgement"));

      lock (Lock)
        if (!PrimaryStationState.OnTimeout(this, e.Context))
          return;

      RaiseReceiveComplete(this, new ProtocolDataEventArgs(null, new VelroNex(), new VelroNex(), e.Context, true));
    }


    /// <summary>
    /// Re-parses good frames carried in Message and ErrorMessage notifications, so listeners get
    /// the link header and direction; both kinds are re-raised as Message. Frames marked Error,
    /// frames without data and other notification types are forwarded unchanged.
    /// </summary>
    internal override void OnNotification(object sender, NotifyEventArgs e)
    {
      switch (e.NotificationType)
      {
      case NotificationType.Message:
      case NotificationType.ErrorMessage:
        var frame = e.Message as Frame;

        if (frame != null && !frame.Error)
        {
          var p = e.ProtocolDataCollection;

          if (p != null)
          {
            var userData    = new ProtocolDataCollection();

            var dataLinkDnp = ParseDataLink(userData, frame, p);
                RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, userData, e.StartTime, e.EndTime, GetMessageDirection(Options, dataLinkDnp.DLControl), dataLinkDnp));

            return;
          }
        }
        break;
      }

      RaiseNotification(this, e);
    }


    internal override void OnClosed(object sender, EventArgs e)
    {
      RaiseClosed(this, e);
    }
    #endregion


    #region Public Methods
    /// <summary>
    /// FCB helpers: the read side is the FCB the secondary station expects next, and the write side
    /// is the FCB the master puts on its next request. Reset sets either one to true.
    /// </summary>
    public void ResetReadFcb()
    {
      SecondaryStationExpectedFcb = true;
    }


    public void ToggleReadFcb()
    {
      SecondaryStationExpectedFcb = !SecondaryStationExpectedFcb;
    }


    public bool NextReadFcb()
    {
      return SecondaryStationExpectedFcb;
    }


    public void ResetWriteFcb()
    {
      MasterStationNextFcb = true;
    }


    public void ToggleWriteFcb()
    {
      MasterStationNextFcb = !MasterStationNextFcb;
    }


    public bool NextWriteFcb()
    {
      return MasterStationNextFcb;
    }


    /// <summary>
    /// Called by the state objects to move this link into their next state; two overloads cover the
    /// primary and secondary sides.
    /// </summary>
    public void ChangeState(PrimaryStateBase state)
    {
      PrimaryStationState = state;
    }


    public void ChangeState(SecondaryStateBase state)
    {
      SecondaryStationState = state;
    }


    public void StartTimer()
    {
      // The timer is tagged with the current SendAsynchState and runs for Options.ResponseTimeout;
      // OnTimeout handles its expiry.
      EnableTimer(Options.ResponseTimeout, SendAsynchState);
    }


    public void CancelTimer()
    {
      DisableTimer();
    }


    public void DoConfirmReceived(DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
    {
      RaiseConfirmReceived(this, new ProtocolDataEventArgs(userData, startTime, endTime, dataLinkDnp, context));
    }


    public void DoRequestReceived(DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
    {
      RaiseRequestReceived(this, new ProtocolDataEventArgs(userData, startTime, endTime, dataLinkDnp, context));
    }


    public void DoConfirmSent(DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
    {
      RaiseConfirmSent(this, new ProtocolDataEventArgs(userData, startTime, endTime, dataLinkDnp, context));
    }


    /// <summary>
    /// Only the frame's direction is used: master-to-slave traffic is reported as ErrorMessage,
    /// anything else as FrameError, with no message attached.
    /// </summary>
    public void DoNotifyFailure(DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
    {
      var direction = GetMessageDirection(Options, dataLinkDnp.DLControl);
      var type = direction == BaseData.Messages.MessageDirection.MasterSlave ? NotificationType.ErrorMessage : NotificationType.FrameError;

      RaiseNotification(this, new NotifyEventArgs(type, null));
    }


    public bool SendAck(AsynchState asynchState)
    {
      // The acknowledgement carries no user data and uses whatever function RspAck holds; it is
      // always sent to Options.DestinationAddress.
      var dataCollection = BuildDataLink(Options.DestinationAddress, new IecDLControl(GetDirection(Options), false, false, RspAck), null);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, asynchState);
    }


    public bool SendNack(AsynchState asynchState)
    {
      var dataCollection = BuildDataLink(Options.DestinationAddress, new IecDLControl(GetDirection(Options), false, false, BaseData.Iec101.DLFunction.RspNack), null);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, asynchState);
    }


    public bool SendLinkStatusReply(AsynchState asynchState)
    {
      var dataCollection = BuildDataLink(Options.DestinationAddress, new IecDLControl(GetDirection(Options), false, false, false, BaseData.Iec101.DLFunction.RspLinkStatus), null);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, asynchState);
    }


    public bool SendLinkStatus()
    {
      // The FCV and FCB flags come from the master's next-flag settings; SendResetLinks builds its
      // control the same way.
      var dataCollection = BuildDataLink(Options.DestinationAddress, new IecDLControl(GetDirection(Options), true, MasterStationNextFcv, MasterStationNextFcb, BaseData.Iec101.DLFunction.ReqLinkStatus), null);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, SendAsynchState);
    }


    public bool SendResetLinks()
    {
      var dataCollection = BuildDataLink(Options.DestinationAddress, new IecDLControl(GetDirection(Options), true, MasterStationNextFcv, MasterStationNextFcb, BaseData.Iec101.DLFunction.ReqResetLink), null);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, SendAsynchState);
    }


    public bool SendTestLink(bool fcb)
    {
      // The FCV flag is the inverse of MasterStationNextFcv, and the FCB comes from the caller,
      // which tracks the toggle.
      var dataCollection = BuildDataLink(Options.DestinationAddress, new IecDLControl(GetDirection(Options), true, !MasterStationNextFcv, fcb, BaseData.Iec101.DLFunction.ReqTest), null);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, SendAsynchState);
    }


    public bool SendUnconfirmedUserData(ProtocolDataCollection userData, AsynchState asynchState)
    {
      // Unconfirmed user data always goes out with the FCB flag false.
      var dataCollection = BuildDataLink(Options.DestinationAddress, new IecDLControl(GetDirection(Options), true, MasterStationNextFcv, false, BaseData.Iec101.DLFunction.ReqUserData), userData);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, asynchState);
    }


    public bool SendDelayedConfirmedUserData(bool fcb)
    {
      // Uses the payload and context stored by SetDelayedConfirmedUserData, with FCV inverted as
      // in SendTestLink and the FCB supplied by the caller.
      var dataCollection = BuildDataLink(Options.DestinationAddress, new IecDLControl(GetDirection(Options), true, !MasterStationNextFcv, fcb, BaseData.Iec101.DLFunction.ReqUserDataConfirm), DelayedConfirmData);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, DelayedAsynchState);
    }


    public void SetDelayedConfirmedUserData(ProtocolDataCollection userData, AsynchState asynchState)
    {
      DelayedConfirmData = userData;
      DelayedAsynchState = asynchState;
    }


    public bool SendServiceNotImplemented(AsynchState asynchState)
    {
      var dataCollection = BuildDataLink(Options.DestinationAddress, new IecDLControl(GetDirection(Options), false, false, BaseData.Iec101.DLFunction.RspLinkServiceNotImplemented), null);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, asynchState);
    }


    public bool SendBadFunction(IecDLControl dlControl, ProtocolDataCollection userData, AsynchState asynchState)
    {
      var dataCollection = BuildDataLink(Options.DestinationAddress, dlControl, userData);

      return SendFrame(FrameType.Variable, dataCollection, dataCollection.Count, asynchState);
    }


    public void ResetRetry()
    {
      RetryCount = 0;
    }


    /// <summary>
    /// Counts one attempt and reports whether another one is allowed. For example, with MaxRetries
    /// 3 after ResetRetry, the first two calls return true and the third returns false, with
    /// RetryCount at 3.
    /// </summary>
    public bool Retry()
    {
      if (++RetryCount >= Options.MaxRetries)
        return false;

      return true;
    }


    public bool IsSendAck(DataLinkDnp dataLinkDnp)
    {
      // An acknowledgement is withheld only when NoAckResponse is set and the stored function
      // matches the received frame in both function code and PRM bit.
      if (MasterStationNextNoAckResponse &&
          MasterStationNextNoAckFunction.Function == dataLinkDnp.DLControl.Function &&
          MasterStationNextNoAckFunction.Prm == dataLinkDnp.DLControl.Prm)
        return false;

      return true;
    }


    public bool IsSendNack()
    {
      return Options.AllowNackResponse;
    }


    /// <summary>
    /// A reset link may be sent unless the NoNackResponse setting is on.
    /// </summary>
    public bool IsSendResetLink()
    {
      return !MasterStationNextNoNackResponse;
    }


    public bool IsSendWrongFcv()
    {
      return MasterStationNextFcv;
    }


    public bool IsSendServiceNotImplemented()
    {
      return Options.AllowNotImplementedResponse;
    }
    #endregion


    #region Private Methods
    /// <summary>
    /// Builds the link header as control byte, destination low byte, destination high byte, source
    /// low byte, source high byte. For example, address 0x0403 with source 0x0001 gives [control,
    /// 0x03, 0x04, 0x01, 0x00]. User data is appended only for the two user-data functions, or for
    /// unknown functions when MasterStationAllowBadFunction is set. Secondary (PRM clear) frames
    /// never carry user data.
    /// </summary>
    private ProtocolDataCollection BuildDataLink(ushort address, IecDLControl dlControl, ProtocolDataCollection userData)
    {
      var dataCollection = new ProtocolDataCollection();

      dataCollection.Add(new ProtocolData((byte)dlControl));
      dataCollection.Add(new ProtocolData(AseBitArray.LOByte(address)));
      dataCollection.Add(new ProtocolData(AseBitArray.HIByte(address)));
      dataCollection.Add(new ProtocolData(AseBitArray.LOByte(Options.SourceAddress)));
      dataCollection.Add(new ProtocolData(AseBitArray.HIByte(Options.SourceAddress)));

      if (dlControl.Prm)
      {
        switch (dlControl.Function)
        {
        case BaseData.Iec101.DLFunction.ReqResetLink:
        case BaseData.Iec101.DLFunction.ReqResetUser:
        case BaseData.Iec101.DLFunction.ReqTest:
        case BaseData.Iec101.DLFunction.ReqLinkStatus:
          break;

        case BaseData.Iec101.DLFunction.ReqUserDataConfirm:
        case BaseData.Iec101.DLFunction.ReqUserData:
          if (userData != null)
            for (int i = 0; i < userData.Count; ++i)
              dataCollection.Add(userData[i]);
          break;

        default:
          if (MasterStationAllowBadFunction && userData != null)
            for (int i = 0; i < userData.Count; ++i)
              dataCollection.Add(userData[i]);
          break;
        }
      }

      return dataCollection;
    }    


    /// <summary>
    /// Reverses BuildDataLink: the first five items become the control, destination and source, and
    /// everything after them is copied into dataCollection as user data. With fewer than five
    /// items, DLControl, Destination and Source keep their defaults and no user data is copied.
    /// Each WordData is cast to byte, so only its low 8 bits are kept.
    /// </summary>
    private static DataLinkDnp ParseDataLink(ProtocolDataCollection dataCollection, Frame frame, ProtocolDataCollection dataLinkData)
    {
      var dataLinkDnp = new DataLinkDnp(frame);

      int i = 0;

      if (dataLinkData.Count >= 5)
      {
        dataLinkDnp.DLControl = new IecDLControl((byte)dataLinkData[i++].WordData);

        var DL_A1 = (byte)dataLinkData[i++].WordData;
        var DL_A2 = (byte)dataLinkData[i++].WordData;

         // The two address bytes are combined in the order BuildDataLink writes them, low byte
         // first.
         dataLinkDnp.Destination = AseBitArray.MakeWord(DL_A1, DL_A2);

        var SA1 = (byte)dataLinkData[i++].WordData;
        var SA2 = (byte)dataLinkData[i++].WordData;


        dataLinkDnp.Source   = AseBitArray.MakeWord(SA1, SA2);

        if (dataCollection != null)
          while (i < dataLinkData.Count)
            dataCollection.Add(dataLinkData[i++]);

      }

      return dataLinkDnp;
    }


    /// <summary>
    /// Nothing is sent in Monitor mode or before ConnectProtocol has set a frame layer; both cases
    /// return false. The frame layer's own send is serialized on the base LockObject, and every
    /// frame goes out as a variable frame.
    /// </summary>
    private bool SendFrame(FrameType frameType, ProtocolDataCollection dataCollection, int length, object context)
    {
      if (!Options.Monitor)
        lock (LockObject)
          if (IecFrameType != null)
            return IecFrameType.Send(FrameType.Variable, dataCollection, length, context);

      return false;
    }
    #endregion
  }
}
