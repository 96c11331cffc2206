using System;
using System.Collections.Generic;
using BaseData;
using BaseData.Dnp;
using Protocols.Iec;

namespace Protocols.Dnp3.SaV5 {
    /// <summary>
    /// Application layer implementation of IEC 870-5-5 for the Balanced class of procedures.
    /// </summary>
    public class Dnp3AppSaV5 : IDnp3AppSA {
        /// <summary>
        /// The type of station (primary or secondary) this application layer represents.
        /// </summary>
        private StationType StationType {
            get;
            set;
        }

        /// <summary>
        /// The device number identifying the remote terminal unit (RTU, station, ...) this application layer is associated with.
        /// </summary>
        private UInt16 RtuId {
            get;
            set;
        }

        /// <summary>
        /// Contains the option parameters used when engaging in communications, 
        /// and is set once when the application layer is initialized.
        /// </summary>
        private Dnp3ApplicationOptions AppOptions {
            get;
            set;
        }

        /// <summary>
        /// Contains the timers and parameters that control some of the behvior of the application layer.
        /// </summary>
        private Dnp3ApplicationParameters AppParameters {
            get;
            set;
        }

        /// <summary>
        /// Provides a Secure Authentication challenge value generator.
        /// </summary>
        private Dnp3SecureAuthenticationState AuthenticationState {
            get;
            set;
        }

        /// <summary>
        /// Maintains a list of users associated with identifiers and their keys.
        /// </summary>
        private Dnp3KeyStates AuthenticationKeyState {
            get;
            set;
        }

        /// <summary>
        /// Contains the options parameters used when engaging in communications.
        /// </summary>
        private DnpSecureAuthenticationOptions AuthenticationOptions {
            get;
            set;
        }

        /// <summary>
        /// Maintains the statistics and thresholds that control the operation of Secure Authentication.
        /// </summary>
        private Dnp3SaStatistics AuthenticationStatistics {
            get;
            set;
        }

        /// <summary>
        /// Maintains the exchanged keys used during Secure Authentication communications.
        /// </summary>
        private Dnp3AppSaKeyExchange AuthenticationKeyExchange {
            get;
            set;
        }

        /// <summary>
        /// Maintains the state machine for the request/response transactions using Secure Authentication.
        /// </summary>
        private Dnp3AppSaV5Channel SolicitedChannel {
            get;
            set;
        }

        /// <summary>
        /// Maintains the state machine for the unsolicited event transactions using Secure Authentication.
        /// </summary>
        private Dnp3AppSaV5Channel UnsolicitedChannel {
            get;
            set;
        }

        /// <summary>
        /// Flag indicating that the Session Timer has elapsed and that a key change should be initiated.
        /// </summary>
        private Boolean SessionKeyTimerElapsed {
            get;
            set;
        }

        // Support for breaking the send of ASDUs into separate transactions.

        /// <summary>
        /// Flag indicating whether a queued response or request transaction is in progress.
        /// </summary>
        private Boolean Sending {
            get;
            set;
        }

        /// <summary>
        /// A FIFO list of ASDUs awaiting transmission.
        /// </summary>
        private Queue<Dnp3AppApduEvent> SendQueue {
            get;
            set;
        }

        /// <summary>
        /// The APDU sent data for the current send transaction.
        /// </summary>
        private Dnp3AppApduEvent SendEvent {
            get;
            set;
        }

        // Application events.

        /// <summary>
        /// Event raised when a Request APDU is to be sent.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> SendRequest;

        /// <summary>
        /// Event raised when a Response APDU is to be sent.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> SendResponse;

        /// <summary>
        /// Event raised when the send of an APDU and confirmation is complete.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> SendComplete;

        /// <summary>
        /// Event raised when the send of an APDU and confirmation has failed.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> SendFailure;

        /// <summary>
        /// Event raised when a Request APDU is received.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> ReceiveRequest;

        /// <summary>
        /// Event raised when an intermediate Response APDU is received.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> ReceiveResponse;

        /// <summary>
        /// Event raised when the final Response APDU is received.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> ReceiveFinalResponse;

        /// <summary>
        /// Event raised when a Response APDU wasn't received within the required timeout.
        /// </summary>
        public event EventHandler<Dnp3AppTimeoutEvent> ResponseTimeout;

        /// <summary>
        /// Event raised when a protocol statistic meets or exceeds a threshold.
        /// </summary>
        public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;

        /// <summary>
        /// Constructs an instance of DNP3 application layer processing (Secure Authentication Version 5 - Balanced).
        /// </summary>
        /// <param name="dlOptions">A structure of link layer protocol parameters.</param>
        /// <param name="appOptions">The options controlling the operation of the application layer.</param>
        /// <param name="appParameters">The parameters controlling the timing, counters and buffer sizes in the application layer.</param>
        /// <param name="authenticationOptions">The options controlling the operation of the Secure Authentication function.</param>
        /// <param name="authenticationKeyState">The table of Secure Authentication users.</param>
        /// <param name="authenticationAsymmetricKeys">The table of asymmetric cipher keys used during the Secure Authentication Key Exchange function.</param>
        /// <param name="authenticationState">Provides the random Secure Authentication state machine and challenge values.</param>
        public Dnp3AppSaV5(Dnp3DataLinkOptions dlOptions, Dnp3ApplicationOptions appOptions, Dnp3ApplicationParameters appParameters, DnpSecureAuthenticationOptions authenticationOptions, Dnp3KeyStates authenticationKeyState, Dnp3AsymmetricKeys authenticationAsymmetricKeys, Dnp3SecureAuthenticationState authenticationState) {
            StationType = dlOptions.StationType;
            // A primary station addresses the remote station through its destination address, and
            // a secondary station through its own source address, so in both cases the identifier
            // names the outstation side.
            RtuId = StationType == StationType.Primary ? dlOptions.DestinationAddress : dlOptions.SourceAddress;
            AppOptions = appOptions;
            AppParameters = appParameters;
            AuthenticationState = authenticationState;
            AuthenticationKeyState = authenticationKeyState;
            AuthenticationOptions = authenticationOptions;
            AuthenticationStatistics = new Dnp3SaStatistics();
            AuthenticationStatistics.StatisticsAdjust += AuthenticationStatistics_StatisticsAdjust;
            // The session key interval option is multiplied by 1000 before it is passed on; an
            // interval of 900, for example, is passed as 900000.
            AuthenticationKeyExchange = new Dnp3AppSaKeyExchange(AuthenticationOptions.SessionKeyInterval * 1000, AuthenticationOptions.SessionKeyChangeCount);
            AuthenticationKeyExchange.SessionTimerElapsed += AuthenticationKeyExchange_SessionTimerElapsed;
            SendQueue = new Queue<Dnp3AppApduEvent>();
            // The solicited channel answers critical errors automatically only on a secondary
            // station, while the unsolicited channel below is always built with this turned on.
            bool autoRespondCriticalError = StationType == StationType.Secondary;
            // Construct the solicited (request/response) channel and register for state transition and transaction events.
            SolicitedChannel = new Dnp3AppSaV5Channel(StationType, RtuId, AppOptions, AppParameters, autoRespondCriticalError, AuthenticationStatistics, AuthenticationKeyExchange, AuthenticationKeyState, authenticationAsymmetricKeys, AuthenticationOptions, AuthenticationState);
            SolicitedChannel.StateChanged += SolicitedChannel_StateChanged;
            SolicitedChannel.SendQueue += SolicitedChannel_SendQueue;
            SolicitedChannel.SendSuccess += SolicitedChannel_SendSuccess;
            SolicitedChannel.SendFailure += SolicitedChannel_SendFailure;
            SolicitedChannel.FinalResponse += SolicitedChannel_FinalResponse;
            SolicitedChannel.Response += SolicitedChannel_Response;
            SolicitedChannel.ResponseTimeout += SolicitedChannel_ResponseTimeout;
            SolicitedChannel.ConfirmResponse += SolicitedChannel_ConfirmResponse;
            SolicitedChannel.Request += SolicitedChannel_Request;
            // Construct the unsolicited (event) channel and register for state transition and transaction events.
            UnsolicitedChannel = new Dnp3AppSaV5Channel(StationType, RtuId, AppOptions, AppParameters, true, AuthenticationStatistics, AuthenticationKeyExchange, AuthenticationKeyState, authenticationAsymmetricKeys, AuthenticationOptions, AuthenticationState);
            UnsolicitedChannel.StateChanged += UnsolicitedChannel_StateChanged;
            UnsolicitedChannel.SendQueue += UnsolicitedChannel_SendQueue;
            UnsolicitedChannel.SendSuccess += UnsolicitedChannel_SendSuccess;
            UnsolicitedChannel.SendFailure += UnsolicitedChannel_SendFailure;
            UnsolicitedChannel.FinalResponse += UnsolicitedChannel_FinalResponse;
            UnsolicitedChannel.Response += UnsolicitedChannel_Response;
            UnsolicitedChannel.ResponseTimeout += UnsolicitedChannel_ResponseTimeout;
            UnsolicitedChannel.ConfirmResponse += UnsolicitedChannel_ConfirmResponse;
            UnsolicitedChannel.Request += UnsolicitedChannel_Request;
            // Reset must run after both channels exist, because it resets them and the send queue.
            Reset();
        }

        /// <summary>
        /// Initiates the send of an APDU.
        /// </summary>
        /// <param name="dlFunction">The link layer function code type indicating whether the outgoing message is confirmed or not.</param>
        /// <param name="apdu">The message structure to send.</param>
        /// <param name="numRetries">The number of retries to use during confirmed message transmission.</param>
        /// <param name="context">User defined data stored during the send operation and available when notification events are raised by the state machine.</param>
        public void Send(BaseData.Iec101.DLFunction dlFunction, Dnp3AppApdu apdu, Int32 numRetries, Object context) {
            // The Uns control bit alone decides which channel carries the message. The two
            // channels keep separate state machines, so a solicited and an unsolicited transaction
            // can be in progress at the same time.
            if (apdu.ApplicationControl.Uns) {
                UnsolicitedChannel.Send(dlFunction, RtuId, apdu, numRetries, context);
            } else {
                SolicitedChannel.Send(dlFunction, RtuId, apdu, numRetries, context);
            }
        }

        /// <summary>
        /// Initiates the send of a Confirmation APDU.
        /// </summary>
        /// <param name="apdu">The message structure to send.</param>
        public void SendConfirm(Dnp3AppApdu apdu) {
            if (apdu.ApplicationControl.Uns) {
                UnsolicitedChannel.SendConfirm(RtuId, apdu);
            } else {
                SolicitedChannel.SendConfirm(RtuId, apdu);
            }
        }

        /// <summary>
        /// Receives notification from below when a transmitted ADPU is successfully sent to the remote station in response to <see cref="Send"/> and (**implementation specific**) it is not confirmed or has already been confirmed.
        /// </summary>
        /// <param name="apdu">The successfully transmitted APDU.</param>
        /// <param name="transport">The link layer parameters used in the transmission.</param>
        /// <param name="startTime">The date/time stamp immediately before initiating the transmission.</param>
        /// <param name="endTime">The date/time stamp immediately after receiving the link layer message confirmation.</param>
        /// <param name="context">The context provided to the send method in <see cref="Send"/> that is being used to correlate associated messages in application.</param>
        public void OnSendSuccess(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context) {
            if (apdu.ApplicationControl.Uns) {
                // The message is classified against the link layer's remote identifier, so key
                // lookups use the station on this transport.
                UnsolicitedChannel.OnSendSuccess(apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
            } else {
                SolicitedChannel.OnSendSuccess(apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
            }
        }

        /// <summary>
        /// Receives notification from below when a transmitted ADPU fails to receive a link layer acknowledgement and (**implementation specific**) has exceeded the specified number of retries in response to <see cref="Send"/>.
        /// </summary>
        /// <param name="apdu">The APDU that failed to be transmitted.</param>
        /// <param name="transport">The link layer parameters that were used in the transmission.</param>
        /// <param name="startTime">The date/time stamp immediately before initiating the transmission.</param>
        /// <param name="endTime">The date/time stamp immediately after receiving the link layer message confirmation.</param>
        /// <param name="context">The context provided to the send method in <see cref="Send"/> that is being used to correlate associated messages in application.</param>
        public void OnSendFailure(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context) {
            if (apdu.ApplicationControl.Uns) {
                // On failure the message is classified against the configured identifier, not the
                // transport's.
                UnsolicitedChannel.OnSendFailure(apdu, transport, ParseApplicationMessage(RtuId, apdu), startTime, endTime, context);
            } else {
                SolicitedChannel.OnSendFailure(apdu, transport, ParseApplicationMessage(RtuId, apdu), startTime, endTime, context);
            }
        }

        /// <summary>
        /// Receives a confirmation notification to a Request APDU previously sent in response to <see cref="Send"/> or <see cref="SendConfirm"/>.
        /// </summary>
        /// <param name="apdu">The confirmation APDU received.</param>
        /// <param name="transport">The link layer parameters in use for the received confirmation message.</param>
        /// <param name="startTime">The date/time stamp immediately before receiving the message.</param>
        /// <param name="endTime">The date/time stamp immediately after receiving the message.</param>
        /// <param name="context">The context provided to the send method in <see cref="Send"/> that is being used to correlate associated messages in application.</param>
        public void OnConfirm(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context) {
        }

        /// <summary>
        /// Receives a low level notification of a response to a transmitted APDU.
        /// </summary>
        /// <param name="apdu">The response APDU received.</param>
        /// <param name="transport">The link layer parameters in use for the received message.</param>
        /// <param name="startTime">The date/time stamp immediately before receiving the message.</param>
        /// <param name="endTime">The date/time stamp immediately after receiving the message.</param>
        /// <param name="context">The context provided to the send method in <see cref="Send"/> that is being used to correlate associated messages in application.</param>
        public void OnResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context) {
            // Notifications from below are received in the context of their own threads. Unsolicited responses are not handled here.
            if (!apdu.ApplicationControl.Uns) {
                SolicitedChannel.OnResponse(apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
            }
        }

        /// <summary>
        /// Receives a low level notification of an unsolicited response.
        /// </summary>
        /// <param name="apdu">The response APDU received.</param>
        /// <param name="transport">The link layer parameters in use for the received message.</param>
        /// <param name="startTime">The date/time stamp immediately before receiving the message.</param>
        /// <param name="endTime">The date/time stamp immediately after receiving the message.</param>
        /// <param name="context">The context provided to the send method in <see cref="Send"/> that is being used to correlate associated messages in application.</param>
        public void OnUnsolicitedResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context) {
            // Notifications from below are received in the context of their own threads. Solicited responses are not handled here.
            if (apdu.ApplicationControl.Uns) {
                // The solicited channel is passed along so that unsolicited processing can take
                // its state into account.
                UnsolicitedChannel.OnUnsolResponse(SolicitedChannel, apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
            }
        }

        /// <summary>
        /// Receives a low-level notification of a received request APDU.
        /// </summary>
        /// <param name="apdu">The request APDU that was received.</param>
        /// <param name="transport">The link layer parameters in use for the received message.</param>
        /// <param name="startTime">The date/time stamp immediately before receiving the message.</param>
        /// <param name="endTime">The date/time stamp immediately after receiving the message.</param>
        /// <param name="context">The context from the link layer send method that is being used to correlate associated messages in multiple layers.</param>
        public void OnRequest(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context) {
            // Only single-fragment requests, with both FIR and FIN set, are passed on;
            // multi-fragment requests are dropped without any notification.
            if (apdu.ApplicationControl.Fir && apdu.ApplicationControl.Fin) {
                // Notifications from below are received in the context of their own threads.
                if (apdu.ApplicationControl.Uns) {
                    UnsolicitedChannel.OnRequest(apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
                } else {
                    SolicitedChannel.OnRequest(apdu, transport, ParseApplicationMessage(transport.DataLink.RtuId(), apdu), startTime, endTime, context);
                }
            }
        }

        /// <summary>
        /// Called to allow the application layer to process timer events and other aspects of the state engine.
        /// </summary>
        public void OnIdle() {
            // Key timer and counter checks run only while the solicited channel is idle, so
            // forcing a key change never interrupts a transaction that is in progress.
            if (SolicitedChannel.IsIdle()) {
                // Check for a Session Timer elapse and use this to move needless key changes to the point where they will execute during the idle interval.
                CheckKeyExchangeTimer(RtuId);
                // Check for a Session Exchange Counter reaching its limit.
                CheckKeyExchangeCounter(RtuId);
                // Proceed with processing other state machine events.
                SolicitedChannel.OnIdle(RtuId);
            }
        }

        /// <summary>
        /// Initiates the set of a parameter associated with some aspect of operation of the application layer.
        /// </summary>
        /// <param name="parameter">The name of the field to set.</param>
        /// <param name="value">The value to assign to the field.</param>
        /// <returns>True, if the parameter update succeeds,  or false, if the parameter is unknown.</returns>
        public Boolean SetParameter(String parameter, Object value) {
            return false;
        }

        /// <summary>
        /// Resets the queues, keys, state machines and statistics of the application layer.
        /// </summary>
        public void Reset() {
            // Purge the send queue (it makes no sense to recover queued transmissions) and pending results (above).
            SendQueue.Clear();
            // Clear the challenge sequence number values.
            AuthenticationState.Reset();
            // Set keys to their "reset" value.
            AuthenticationKeyState.Reset(UpdateKeyStatus.NotInit, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
            // Reset the state machines.
            SolicitedChannel.Reset();
            UnsolicitedChannel.Reset();
            // Reset exchanged session key counters and other random data.
            AuthenticationKeyExchange.Reset();
            AuthenticationStatistics.Reset();
            // Thresholds are read only when statistics are configured, and the indexes below must
            // exist in the list. Any statistics list that is not empty but is shorter than
            // eighteen entries will throw here.
            if (AuthenticationOptions.ProtocolStatistics.Count > 0) {
                // Set the threshold for counting the number of times a response with an invalid authentication message is received since the last response with a valid authentication message.
                AuthenticationStatistics.MaxAuthenticationFailures = AuthenticationOptions.ProtocolStatistics[2].Threshold;
                // Set the threshold for counting the number of times an aggressive mode request doesn't receive a response before the fragment timeout period elapses.
                AuthenticationStatistics.MaxReplyTimeouts = AuthenticationOptions.ProtocolStatistics[3].Threshold;
                // Set the threshold for counting the number of times an authentication error counter reaches its limit.
                AuthenticationStatistics.MaxAuthenticationRekeys = AuthenticationOptions.ProtocolStatistics[4].Threshold;
                // Set the threshold for counting the number of times an error message was sent as a result of receiving an authentication message in error.
                AuthenticationStatistics.MaxErrorMessagesSent = AuthenticationOptions.ProtocolStatistics[10].Threshold;
                // Set the threshold for counting the number of times the link layer has been primed or in other words, restarted.
                AuthenticationStatistics.MaxRekeysRestart = AuthenticationOptions.ProtocolStatistics[17].Threshold;
            }
        }

        /// <summary>
        /// Shutdown operation and clean up resources.
        /// </summary>
        public void Close() {
            SolicitedChannel.Close();
            UnsolicitedChannel.Close();
        }

        /// <summary>
        /// Receives notification from the session key timer that a key change should be executed.
        /// </summary>
        /// <param name="sender">Used to send the event.</param>
        /// <param name="e">The event being sent.</param>
        private void AuthenticationKeyExchange_SessionTimerElapsed(object sender, EventArgs e) {
            // This only sets a flag; the key change itself is deferred to OnIdle on the
            // application thread.
            SessionKeyTimerElapsed = true;
        }

        /// <summary>
        /// Forwards a user statistics adjustment notification to the higher level.
        /// </summary>
        /// <param name="sender">Used to send the event.</param>
        /// <param name="e">The event being sent.</param>
        private void AuthenticationStatistics_StatisticsAdjust(object sender, ProtocolStatisticsNotification e) {
            RaiseStatisticsAdjust(e);
        }

        /// <summary>
        /// Receives notification of a state transition by the message exchange channel.
        /// </summary>
        /// <param name="sender">Used to send the event.</param>
        /// <param name="e">The event being sent.</param>
        private void SolicitedChannel_StateChanged(object sender, EventArgs e) {
            // Queued sends are released only once the channel returns to idle, which keeps one
            // transaction per channel.
            if (SolicitedChannel.IsIdle()) {
                CheckSend();
            }
        }

        /// <summary>
        /// Accepts message ADPU/fragments that are to be transmitted in the correct channel mode.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The value of the successfully transmitted fragment.</param>
        private void SolicitedChannel_SendQueue(object sender, Dnp3AppApduEvent e) {
            QueueFrame(e);
        }

        /// <summary>
        /// Receives notification from the transmit channel that the pending transmission was successfully completed.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The value of the successfully transmitted fragment.</param>
        private void SolicitedChannel_SendSuccess(object sender, Dnp3AppApduEvent e) {
            // The completion event clears Sending before CheckSend runs, so the next queued item
            // can go out.
            RaiseSendComplete(e);
            CheckSend();
        }

        /// <summary>
        /// Receives notification from the transmit channel that the pending send transmission failed.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The value of the unsuccessfully transmitted fragment.</param>
        private void SolicitedChannel_SendFailure(object sender, Dnp3AppApduEvent e) {
            new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            // The failure event clears Sending as well, so one failed message does not stall the
            // rest of the queue.
            RaiseSendFailure(e);
            CheckSend();
        }

        /// <summary>
        /// Receives notification from the transmit channel that a pending response has timed out awaiting a response.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The APDU, context and notification data.</param>
        private void SolicitedChannel_ResponseTimeout(object sender, Dnp3AppTimeoutEvent e) {
            RaiseResponseTimeout(e);
        }

        /// <summary>
        /// Receives an APDU response notification when the final fragment isn't received.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The APDU, context and notification data.</param>
        private void SolicitedChannel_Response(object sender, Dnp3AppApduEvent e) {
            RaiseReceiveResponse(e);
        }

        /// <summary>
        /// Receives an APDU request notification.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The APDU, context and notification data.</param>
        private void SolicitedChannel_Request(object sender, Dnp3AppApduEvent e) {
            RaiseReceiveRequest(e);
        }

        /// <summary>
        /// Receives an APDU response notification.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The APDU, context and notification data.</param>
        private void SolicitedChannel_FinalResponse(object sender, Dnp3AppApduEvent e) {
            RaiseReceiveFinalResponse(e);
        }

        /// <summary>
        /// Receives notification from the receive channel that an automatic confirmation response was sent.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The confirmation APDU sent to the remote device.</param>
        private void SolicitedChannel_ConfirmResponse(object sender, Dnp3AppApduEvent e) {
            new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            SolicitedChannel_SendSuccess(sender, SendEvent);
        }

        /// <summary>
        /// Receives notification of a state transition by the unsolicited event channel.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The event being sent.</param>
        private void UnsolicitedChannel_StateChanged(object sender, EventArgs e) {
            if (UnsolicitedChannel.IsIdle()) {
                CheckSend();
            }
        }

        /// <summary>
        /// Accepts message ADPU/fragments that are to be transmitted in the correct channel mode.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The value of the successfully transmitted fragment.</param>
        private void UnsolicitedChannel_SendQueue(object sender, Dnp3AppApduEvent e) {
            QueueFrame(e);
        }

        /// <summary>
        /// Receives notification from the unsolicited event channel that the pending send was successfully completed.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The value of the successfully transmitted fragment.</param>
        private void UnsolicitedChannel_SendSuccess(object sender, Dnp3AppApduEvent e) {
            RaiseSendComplete(e);
            CheckSend();
        }

        /// <summary>
        /// Receives notification from the unsolicited event channel that the pending send transmission failed.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The value of the unsuccessfully transmitted fragment.</param>
        private void UnsolicitedChannel_SendFailure(object sender, Dnp3AppApduEvent e) {
            new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            RaiseSendFailure(e);
            CheckSend();
        }

        /// <summary>
        /// Receives notification from the unsolicited event channel that a pending response has timed out awaiting a response.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The APDU, context and notification data.</param>
        private void UnsolicitedChannel_ResponseTimeout(object sender, Dnp3AppTimeoutEvent e) {
            RaiseResponseTimeout(e);
        }

        /// <summary>
        /// Receives an APDU as a request notification.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The APDU, context and notification data.</param>
        private void UnsolicitedChannel_Request(object sender, Dnp3AppApduEvent e) {
            RaiseReceiveRequest(e);
        }

        /// <summary>
        /// Receives an APDU as an intermediate (not final) response notification.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The APDU, context and notification data.</param>
        private void UnsolicitedChannel_Response(object sender, Dnp3AppApduEvent e) {
            RaiseReceiveResponse(e);
        }

        /// <summary>
        /// Receives an APDU as a final response notification.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The APDU, context and notification data.</param>
        private void UnsolicitedChannel_FinalResponse(object sender, Dnp3AppApduEvent e) {
            RaiseReceiveFinalResponse(e);
        }

        /// <summary>
        /// Receives notification from the unsolicited event channel that an automatic confirmation response was sent.
        /// </summary>
        /// <param name="sender">The state machine that sent the event.</param>
        /// <param name="e">The confirmation APDU sent to the remote device.</param>
        private void UnsolicitedChannel_ConfirmResponse(object sender, Dnp3AppApduEvent e) {
            new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            SolicitedChannel_SendSuccess(sender, SendEvent);
        }

        /// <summary>
        /// Parses application layer request messages to inform the state machine about the message.
        /// </summary>
        /// <param name="rtuId">The client/server device identifier.</param>
        /// <param name="apdu">The APDU structure.</param>
        /// <returns>The signal to be conveyed to the state machine in the application layer.</returns>
        private Dnp3AppSaV5StateEvent ParseApplicationMessage(UInt16 rtuId, Dnp3AppApdu apdu) {
            // The function code decides how the object signal is read. Authentication functions
            // return the raw signal, critical functions default to CriticalAsdu, and unsolicited
            // responses default to the non-critical signal.
            switch (apdu.ApplicationFunction) {
                case APFunction.AuthenticationRequest:
                case APFunction.AuthenticationRequestNA:
                case APFunction.AuthenticationResponse:
                    // Parse the ADPU's object collection for secure authentication objects.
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
                case APFunction.FileOpen:
                case APFunction.FileClose:
                case APFunction.FileDelete:
                case APFunction.FileInfo:
                case APFunction.FileAuthenticate:
                case APFunction.FileAbort: {
                    // Parse the ADPU's object collection for secure authentication objects.
                    Dnp3AppSaV5StateEvent state = ParseApplicationGroups(rtuId, apdu.ApplicationObjects);
                    // These functions change outstation state, so a fragment without its own
                    // authentication objects is classed as critical and must be challenged before
                    // it is acted on.
                    return state != Dnp3AppSaV5StateEvent.None && state != Dnp3AppSaV5StateEvent.Null ? state : Dnp3AppSaV5StateEvent.CriticalAsdu;
                }
                case APFunction.Unsolicited: {
                    // Parse the ADPU's object collection for secure authentication objects.
                    Dnp3AppSaV5StateEvent state = ParseApplicationGroups(rtuId, apdu.ApplicationObjects);
                    // An unsolicited response without authentication objects starts out
                    // non-critical.
                    if (state == Dnp3AppSaV5StateEvent.None || state == Dnp3AppSaV5StateEvent.Null) {
                        state = Dnp3AppSaV5StateEvent.UnsolicitedNonCriticalAsdu;
                    }
                    // Allow some unsolicited messages to be processed in a manner identical to critical ASDUs, but that requires specific configuration by the user.
                    if (state == Dnp3AppSaV5StateEvent.UnsolicitedNonCriticalAsdu && AuthenticationOptions.OptionalFunctionCodes.Contains(apdu.ApplicationFunction)) {
                        return Dnp3AppSaV5StateEvent.UnsolicitedCriticalAsdu;
                    }
                    return state;
                }
                case APFunction.Response: {
                    // Parse the ADPU's object collection for secure authentication objects.
                    Dnp3AppSaV5StateEvent state = ParseApplicationGroups(rtuId, apdu.ApplicationObjects);
                    // A response carrying an authentication object returns its signal at once.
                    // Otherwise control breaks out so the optional function code list can still
                    // mark the response critical.
                    if (state != Dnp3AppSaV5StateEvent.None && state != Dnp3AppSaV5StateEvent.Null) {
                        return state;
                    }
                    break;
                }
                case APFunction.Freeze:
                case APFunction.FreezeNA:
                case APFunction.FreezeReset:
                case APFunction.FreezeResetNA:
                case APFunction.FreezeTime:
                case APFunction.FreezeTimeNA:
                case APFunction.InitData:
                case APFunction.AssignClass:
                case APFunction.TimeDelay:
                case APFunction.ActivateConfiguration:
                default:
                    // By not checking for the return value here, the function code gets checked if it is in the OptionalFunctionCodes list.
                    // This section won't complicate the master/outstation processing since it will still ignore non-optional function codes
                    // while adding secure authentication AOs and critical flag setting functionality to optional functions.
                    break;
            }
            // Parse the ADPU's object collection for secure authentication objects.
            if (AuthenticationOptions.OptionalFunctionCodes.Contains(apdu.ApplicationFunction)) {
                Dnp3AppSaV5StateEvent state = ParseApplicationGroups(rtuId, apdu.ApplicationObjects);
                return state != Dnp3AppSaV5StateEvent.None && state != Dnp3AppSaV5StateEvent.Null ? state : Dnp3AppSaV5StateEvent.CriticalAsdu;
            }
            return Dnp3AppSaV5StateEvent.None;
        }

        /// <summary>
        /// Parses the received collection of application layer objects looking for Secure Authentication objects.
        /// </summary>
        /// <param name="rtuId">The identifier for the remote station/device.</param>
        /// <param name="applicationObjects">The collection of application layer objects.</param>
        /// <returns>The signal derived from the first Secure Authentication object found, or none, if there is no such object.</returns>
        private Dnp3AppSaV5StateEvent ParseApplicationGroups(UInt16 rtuId, DnpApplicationGroupCollection applicationObjects) {
            if (applicationObjects != null) {
                // An empty object collection yields Null rather than None. Callers treat the two
                // the same, but the distinction is kept for the state machine.
                if (applicationObjects.Count == 0) {
                    return Dnp3AppSaV5StateEvent.Null;
                }
                foreach (DnpAPObject obj in applicationObjects) {
                    if (obj.GroupType == APObjectType.Authentication) {
                        // Parse the object collections by inspecting samples within the collections based on the object's variation.
                        foreach (AsePointData data in obj.PointDataVector) {
                            DnpAuthentication auth = data.PointAuthentication;
                            switch ((APObj120Var)obj.Variation) {
                                case APObj120Var.Challenge:
                                    // Compare the received value with that expected and determine whether it is valid and if they keys are valid.
                                    if (auth.UserNumber == 0) {
                                        return Dnp3AppSaV5StateEvent.ChallengeOk;
                                    } else {
                                        // A user unknown for this station yields ChallengeInvalid,
                                        // which differs from a known user whose key is not yet
                                        // established (ChallengeKeyError).
                                        Dnp3KeyState state = AuthenticationKeyState.GetKeyState(rtuId, auth.UserNumber);
                                        if (state == null) {
                                            return Dnp3AppSaV5StateEvent.ChallengeInvalid;
                                        }
                                        return state.KeyStatus == UpdateKeyStatus.OK ? Dnp3AppSaV5StateEvent.ChallengeOk : Dnp3AppSaV5StateEvent.ChallengeInvalid;
                                    }
                                case APObj120Var.Reply:
                                    return auth.AuthenticationValid ? Dnp3AppSaV5StateEvent.ReplyOk : Dnp3AppSaV5StateEvent.ReplyInvalid;
                                case APObj120Var.SessionRequest:
                                    // Get the state of the key being exchanged for the remote RTU and determine if it matches that expected.
                                    return Dnp3AppSaV5StateEvent.KeyStatusRequest;
                                case APObj120Var.SessionStatus:
                                    // Get the state of the key being exchanged between the local and remote stations.
                                    if (auth.KeyStatus == UpdateKeyStatus.OK) {
                                        Dnp3KeyState state = AuthenticationKeyState.GetKeyState(rtuId, auth.UserNumber);
                                        if (state == null) {
                                            return Dnp3AppSaV5StateEvent.KeyStatusInvalid;
                                        } else if (state.KeyStatus == UpdateKeyStatus.NotInit) {
                                            return Dnp3AppSaV5StateEvent.KeyStatusOk;
                                        } else {
                                            return auth.AuthenticationValid ? Dnp3AppSaV5StateEvent.KeyStatusOk : Dnp3AppSaV5StateEvent.KeyStatusInvalid;
                                        }
                                    }
                                    // Any reported key status other than Established ends up here,
                                    // whatever the local key state is.
                                    return Dnp3AppSaV5StateEvent.KeyStatusNotOk;
                                case APObj120Var.ChangeSessionKey:
                                    return auth.AuthenticationValid ? Dnp3AppSaV5StateEvent.KeyChangeOk : Dnp3AppSaV5StateEvent.KeyChangeInvalid;
                                case APObj120Var.Mac:
                                    // Compare the received value with that expected and determine whether it is valid and if they keys are valid.
                                    return auth.AuthenticationValid ? Dnp3AppSaV5StateEvent.AggressiveOk : Dnp3AppSaV5StateEvent.AggressiveInvalid;
                                case APObj120Var.Error:
                                    // Determine from the reason code whether an error is being reported.
                                    return auth.Reason == 0x01 ? Dnp3AppSaV5StateEvent.AuthError : Dnp3AppSaV5StateEvent.Error;
                                // Only the first Group 120 object that yields a signal decides the
                                // result; any later objects in the same fragment are not inspected
                                // once a case returns.
                                case APObj120Var.UpdateKeyChange:
                                    // Compare the received value with that expected and determine whether it is valid and if they keys are valid.
                                    return auth.AuthenticationValid ? Dnp3AppSaV5StateEvent.UpdateKeyChangeOk : Dnp3AppSaV5StateEvent.UpdateKeyChangeInvalid;
                                case APObj120Var.UserStatusChange:
                                    // Compare the received value with that expected and determine whether it is valid and if they keys are valid.
                                    return auth.AuthenticationValid ? Dnp3AppSaV5StateEvent.UserStatusChangeOk : Dnp3AppSaV5StateEvent.UserStatusChangeInvalid;
                                case APObj120Var.UserCertification:
                                    return auth.AuthenticationValid ? Dnp3AppSaV5StateEvent.UserCertificateOk : Dnp3AppSaV5StateEvent.UserCertificateInvalid;
                                case APObj120Var.UpdateKeyChangeRequest:
                                    return Dnp3AppSaV5StateEvent.UpdateKeyChangeRequest;
                                case APObj120Var.UpdateKeyChangeReply:
                                    return Dnp3AppSaV5StateEvent.UpdateKeyChangeResponse;
                                case APObj120Var.UpdateKeyChangeConfirmation:
                                    // The confirmation must be valid and accompanied by at least one other object; otherwise parsing continues.
                                    if (!auth.AuthenticationValid || applicationObjects.Count < 2) {
                                        return Dnp3AppSaV5StateEvent.UpdateKeyChangeInvalid;
                                    }
                                    break;
                                // An aggressive-mode object (g120v3) has no case: it carries no MAC,
                                // so the scan goes on to the g120v9 MAC at the end of the fragment,
                                // which decides (case Mac), as in SAv2.
                                case APObj120Var.UpdateKeyChangeSignature:
                                    // Compare the received value with that expected and determine whether it is valid and if they keys are valid.
                                    if (!auth.AuthenticationValid) {
                                        // Lone or with other objects, the signature is classed
                                        // with the aggressive-mode signals.
                                        return applicationObjects.Count == 1 ? Dnp3AppSaV5StateEvent.AggressiveInvalid : Dnp3AppSaV5StateEvent.AggressiveInvalid;
                                    } else {
                                        return applicationObjects.Count == 1 ? Dnp3AppSaV5StateEvent.AggressiveOk : Dnp3AppSaV5StateEvent.AggressiveOk;
                                    }
                            }
                        }
                    }
                }
            }
            // Reached for a null collection, for fragments with no Group 120 objects, and for a
            // confirmation that falls through without another object returning.
            return Dnp3AppSaV5StateEvent.None;
        }

        /// <summary>
        /// Gets the number of retries applicable to this message.
        /// </summary>
        /// <param name="apdu">The ADPU structure representing the message.</param>
        /// <returns>The number of retries to use when sending on confirmed communications channels.</returns>
        private Int32 NumberRetries(Dnp3AppApdu apdu) {
            return 0;
        }

        /// <summary>
        /// Queues a message to send in response to an idle event.
        /// </summary>
        /// <param name="e">The ASDU to send or queue.</param>
        private void QueueFrame(Dnp3AppApduEvent e) {
            switch (e.Apdu.ApplicationFunction) {
                // Authentication messages skip the queue and go out at once, because the channel
                // is waiting for them in the middle of a transaction. Queueing them behind
                // ordinary messages would stall it.
                case APFunction.AuthenticationRequest:
                case APFunction.AuthenticationRequestNA:
                    RaiseSendRequest(e);
                    break;
                case APFunction.AuthenticationResponse:
                    RaiseSendResponse(e);
                    break;
                default:
                    // The queue is locked because channel events and lower-layer notifications
                    // arrive on their own threads.
                    lock (SendQueue) {
                        SendQueue.Enqueue(e);
                    }
                    CheckSend();
                    break;
            }
            return;
        }

        /// <summary>
        /// Checks the send queue for pending ASDUs to send.
        /// </summary>
        /// <returns>True, if an item is sent, or false, if the queue is empty.</returns>
        private Boolean CheckSend() {
            // Only send when the solicited channel is idle, or when key changes are disabled for testing.
            if (SolicitedChannel.IsIdle() || AuthenticationOptions.TestNoKeyChange) {
                // Only one queued transaction is outstanding at a time. Sending is set when an
                // item is raised and cleared on its completion or failure.
                if (!Sending) {
                    // implementation specific
                    Dnp3AppApduEvent item = null;
                    lock (SendQueue) {
                        if (SendQueue.Count > 0) {
                            item = SendQueue.Dequeue();
                        }
                    }
                    if (item != null) {
                        SendEvent = item;
                        // Response type functions go out through the response event; everything
                        // else goes out as a request.
                        switch (item.Apdu.ApplicationFunction) {
                            case APFunction.Response:
                            case APFunction.Unsolicited:
                            case APFunction.AuthenticationResponse:
                                return RaiseSendResponse(item);
                            default:
                                return RaiseSendRequest(item);
                        }
                    }
                }
            }
            // Also returned when a send is already in progress or the channel is busy; false does
            // not mean the queue is empty.
            return false;
        }

        /// <summary>
        /// Checks for a session key counter reaching its limit and initiating a need for a key change.
        /// </summary>
        /// <param name="rtuId">The remote device identifier.</param>
        private void CheckKeyExchangeCounter(UInt16 rtuId) {
            // Reaching the session key change count has the same effect as the timer elapsing.
            if (AuthenticationKeyExchange.CheckSessionKeyCounter()) {
                switch (StationType) {
                    case StationType.Primary:
                        // A primary invalidates only its configured user's key for this station,
                        // which forces a new session key exchange.
                        AuthenticationKeyState.SetKeyState(rtuId, AuthenticationOptions.User, UpdateKeyStatus.NotInit);
                        break;
                    case StationType.Secondary:
                        // A secondary resets every user's key, so all users must set up their keys
                        // again.
                        AuthenticationKeyState.Reset(UpdateKeyStatus.NotInit, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                        break;
                }
            }
        }

        /// <summary>
        /// Checks for the session key timer expiring with the time required to change session keys before the session timer expires.
        /// </summary>
        /// <param name="rtuId">The remote device identifier.</param>
        private void CheckKeyExchangeTimer(UInt16 rtuId) {
            if (SessionKeyTimerElapsed) {
                // The flag is cleared before acting, so a timer that elapses again during the key
                // reset is kept for the next idle pass.
                SessionKeyTimerElapsed = false;
                switch (StationType) {
                    case StationType.Primary:
                        AuthenticationKeyState.SetKeyState(rtuId, AuthenticationOptions.User, UpdateKeyStatus.NotInit);
                        break;
                    case StationType.Secondary:
                        AuthenticationKeyState.Reset(UpdateKeyStatus.NotInit, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                        break;
                }
            }
        }

        /// <summary>
        /// Raises the event that notifies the higher level app that a request is to be transmitted.
        /// </summary>
        /// <param name="apduEvent">The APDU, context structure being sent.</param>
        private Boolean RaiseSendRequest(Dnp3AppApduEvent apduEvent) {
            // Sending is set even when no handler is attached, so the queue stays held until
            // completion or failure is reported.
            Sending = true;
            EventHandler<Dnp3AppApduEvent> handler = SendRequest;
            if (handler != null) {
                handler(this, apduEvent);
            }
            return true;
        }

        /// <summary>
        /// Raises the event that notifies the higher level app that a response is to be transmitted.
        /// </summary>
        /// <param name="apduEvent">The APDU, context structure being sent.</param>
        private Boolean RaiseSendResponse(Dnp3AppApduEvent apduEvent) {
            Sending = true;
            EventHandler<Dnp3AppApduEvent> handler = SendResponse;
            if (handler != null) {
                handler(this, apduEvent);
            }
            return true;
        }

        /// <summary>
        /// Raises the event that notifies the higher level app that a message has been successfully transmitted and confirmed.
        /// </summary>
        /// <param name="apduEvent">The APDU, context structure being sent.</param>
        private void RaiseSendComplete(Dnp3AppApduEvent apduEvent) {
            Sending = false;
            EventHandler<Dnp3AppApduEvent> handler = SendComplete;
            if (handler != null) {
                handler(this, apduEvent);
            }
        }

        /// <summary>
        /// Raises the event that notifies the higher level app that a message failed transmission.
        /// </summary>
        /// <param name="apduEvent">The APDU, context structure being sent.</param>
        private void RaiseSendFailure(Dnp3AppApduEvent apduEvent) {
            Sending = false;
            EventHandler<Dnp3AppApduEvent> handler = SendFailure;
            if (handler != null) {
                handler(this, apduEvent);
            }
        }

        /// <summary>
        /// Raises the event that notifies the higher level app that a message has been successfully received.
        /// </summary>
        /// <param name="apduEvent">The APDU, context structure being sent.</param>
        private void RaiseReceiveRequest(Dnp3AppApduEvent apduEvent) {
            EventHandler<Dnp3AppApduEvent> handler = ReceiveRequest;
            if (handler != null) {
                handler(this, apduEvent);
            }
        }

        /// <summary>
        /// Raises the event that notifies the higher level app that a message has been successfully received.
        /// </summary>
        /// <param name="apduEvent">The APDU, context structure being sent.</param>
        private void RaiseReceiveResponse(Dnp3AppApduEvent apduEvent) {
            EventHandler<Dnp3AppApduEvent> handler = ReceiveResponse;
            if (handler != null) {
                handler(this, apduEvent);
            }
        }

        /// <summary>
        /// Raises the event that notifies the higher level app that a message has been successfully received.
        /// </summary>
        /// <param name="apduEvent">The APDU, context structure being sent.</param>
        private void RaiseReceiveFinalResponse(Dnp3AppApduEvent apduEvent) {
            EventHandler<Dnp3AppApduEvent> handler = ReceiveFinalResponse;
            if (handler != null) {
                handler(this, apduEvent);
            }
        }

        /// <summary>
        /// Notifies the higher level that a confirm response didn't receive a response before the confirm timeout period elapsed.
        /// </summary>
        /// <param name="apduEvent">The APDU, context structure being sent.</param>
        private void RaiseResponseTimeout(Dnp3AppTimeoutEvent apduEvent) {
            EventHandler<Dnp3AppTimeoutEvent> handler = ResponseTimeout;
            if (handler != null) {
                handler(this, apduEvent);
            }
        }

        /// <summary>
        /// Notifies the higher level that an individual user statistic has adjusted.
        /// </summary>
        /// <param name="e">The user statistics event notification being sent.</param>
        private void RaiseStatisticsAdjust(ProtocolStatisticsNotification e) {
            // Unlike the other raisers, this reads the event field twice instead of copying it, so
            // it relies on the handler not being removed between the check and the call.
            if (StatisticsAdjust != null) {
                StatisticsAdjust(this, e);
            }
        }
    }
}
