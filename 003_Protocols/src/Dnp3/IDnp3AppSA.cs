using System;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3
{
    /// <summary>
    /// The IDnp3AppSA protocol is used for the application
    /// layer to implement the secure authentication features of Dnp3 protocol.
    /// </summary>
    public interface IDnp3AppSA 
    {
        #region Events
        /// <summary>
        /// The SendRequest event is used to notify the test step that 
        /// a request has been sent successfully.
        /// </summary>
        event EventHandler<Dnp3AppApduEvent> SendRequest;

        /// <summary>
        /// The SendResponse event is used to notify the test step that 
        /// a response has been sent successfully.
        /// </summary>
        event EventHandler<Dnp3AppApduEvent> SendResponse;

        /// <summary>
        /// The SendComplete event is used to notify the test step that 
        /// a send has completed.
        /// </summary>
        event EventHandler<Dnp3AppApduEvent> SendComplete;
  
        /// <summary>
        /// The SendFailure event is used to notify the test step that 
        /// a response has been sent unsuccesfully.
        /// </summary>
        event EventHandler<Dnp3AppApduEvent> SendFailure;
  
        /// <summary>
        /// The ReceiveRequest event is used to notify the test step that 
        /// a request has been received successfully.
        /// </summary>
        event EventHandler<Dnp3AppApduEvent> ReceiveRequest;

        /// <summary>
        /// The ReceiveResponse event is used to notify the test step that 
        /// a response has been received successfully.
        /// </summary>
        event EventHandler<Dnp3AppApduEvent> ReceiveResponse;

        /// <summary>
        /// Separate from ReceiveResponse so that listeners can tell when the final fragment of a
        /// response has arrived.
        /// </summary>
        event EventHandler<Dnp3AppApduEvent> ReceiveFinalResponse;

        /// <summary>
        /// Uses its own event argument type because a timeout carries no received APDU.
        /// </summary>
        event EventHandler<Dnp3AppTimeoutEvent> ResponseTimeout;

        /// <summary>
        /// The StatisticsAdjust is used to adjust the PortStatistics
        /// in PortThread as things go on.
        /// </summary>
        event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;
        #endregion

        /// <summary>
        /// The Send method is used to send a DNP3 apdu from the
        /// test step to the application layer. 
        /// </summary>
        /// <param name="apdu">contains the original values from the test step
        /// and are unmodified</param>
        /// <param name="dlFunction">is the data link layer function</param>
        void Send(DLFunction dlFunction, Dnp3AppApdu apdu, int numRetries, object context);

        /// <summary>
        /// The SendConfirm method is used to send a DNP3 apdu from the
        /// test step to the application layer. 
        /// </summary>
        /// <param name="apdu">contains the original values from the test step
        /// and are unmodified</param>
        void SendConfirm(Dnp3AppApdu apdu);

        /// <summary>
        /// The OnSendSuccess method is used to notiy the test step that a
        /// transmission has been successfully accomplished.
        /// </summary>
        /// <param name="apdu">contains the normalized APDU including application
        /// confirmation field.</param>
        /// <param name="transport">is a transport header object</param>
        /// <param name="startTime">is the message start time</param>
        /// <param name="endTime">is the message end time</param>
        /// <param name="context">is a reference to the trigger index</param>
        void OnSendSuccess(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context);

        /// <summary>
        /// The OnSendFailure method is used to notiy the test step that a
        /// transmission has been unsuccessfully accomplished.
        /// </summary>
        /// <param name="apdu">contains the normalized APDU including application
        /// confirmation field.</param>
        /// <param name="transport">is a transport header object</param>
        /// <param name="startTime">is the message start time</param>
        /// <param name="endTime">is the message end time</param>
        /// <param name="context">is a reference to the trigger index</param>
        void OnSendFailure(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context);

        /// <summary>
        /// The OnConfirm method is used to notiy the test step that a
        /// confirmation has been successfully received.
        /// </summary>
        /// <param name="apdu">contains the normalized APDU including application
        /// confirmation field.</param>
        /// <param name="transport">is a transport header object</param>
        /// <param name="startTime">is the message start time</param>
        /// <param name="endTime">is the message end time</param>
        /// <param name="context">is a reference to the trigger index</param>
        void OnConfirm(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context);

        /// <summary>
        /// The OnResponse method is used to notiy the test step that a
        /// resposne has been successfully received.
        /// </summary>
        /// <param name="apdu">contains the APDU in reply to the original request.</param>
        /// <param name="transport">is a transport header object</param>
        /// <param name="startTime">is the message start time</param>
        /// <param name="endTime">is the message end time</param>
        /// <param name="context">is a reference to the trigger index</param>
        void OnResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context);

        /// <summary>
        /// The OnUnsolicitedResponse method is used to notiy the test step that a
        /// response has been successfully received.
        /// </summary>
        /// <param name="apdu">contains the APDU in reply to the original request.</param>
        /// <param name="transport">is a transport header object</param>
        /// <param name="startTime">is the message start time</param>
        /// <param name="endTime">is the message end time</param>
        /// <param name="context">is a reference to the trigger index</param>
        void OnUnsolicitedResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context);

        /// <summary>
        /// The OnRequest method is used to notiy the test step that a
        /// request has been successfully received. This occurs when the 
        /// SET_SLAVE_MODE is selected.
        /// </summary>
        /// <param name="apdu">contains the APDU in reply to the original request.</param>
        /// <param name="transport">is a transport header object</param>
        /// <param name="startTime">is the message start time</param>
        /// <param name="endTime">is the message end time</param>
        /// <param name="context">is a reference to the trigger index</param>
        void OnRequest(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, object context);

        /// <summary>
        /// The OnIdle method is used to notify response and confirmation 
        /// timing that the Application is idle and available for
        /// transmission if necessary.
        /// </summary>
        void OnIdle();

        /// <summary>
        /// The Reset method is rquired by tests to reset the 
        /// application layer.
        /// </summary>
        void Reset();

        /// <summary>
        /// The Close method is used to close the application layer.
        /// </summary>
        void Close();

        /// <summary>
        /// Same convention as the IDnp3 SetParameter, returning false when the named parameter is
        /// not recognised.
        /// </summary>
        bool SetParameter(string parameter, object value);
    }
}
