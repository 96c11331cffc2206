/*
 * Splits outgoing user data into transport segments and sends them one after another. Send or
 * Broadcast sets the first transmit sequence and picks a state. After each successful send, the
 * current state's OnSendSuccess either reports the message finished with true or advances the
 * sequence and sends the next segment.
 */
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3
{
  public abstract class TransmitStateBase
  {
    protected static readonly object lockObject = new object();

    public bool Send(Dnp3Transport transport, DLFunction dlFunction, ProtocolDataCollection userData, Communication.AsynchState asynchState)
    {
      transport.SetInitialTransmitSequence();
      // Data that fits in one segment needs no follow-up, so idle is chosen; otherwise the
      // assembly state sends the remaining segments as each send succeeds.
      transport.ChangeState(NextState(transport.IsSingleSegment(userData)));
      return transport.DoSendTransportData(dlFunction, userData, asynchState);
    }

    public bool Broadcast(Dnp3Transport transport, ushort address, DLFunction dlFunction, ProtocolDataCollection userData, Communication.AsynchState asynchState)
    {
      transport.SetInitialTransmitSequence();
      // Broadcast always uses idle, so its first successful send ends the message.
      transport.ChangeState(TransmitStateIdle.Instance);
      return transport.DoBroadcastTransportData(address, dlFunction, userData, asynchState);
    }

    public abstract bool OnSendSuccess(Dnp3Transport transport, TransportDnp3 transportDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, Communication.AsynchState asynchState);

    private TransmitStateBase NextState(bool singleSegment)
    {
      if (singleSegment) return TransmitStateIdle.Instance;
      return TransmitStateAssembly.Instance;
    }
  }

  #region Idle State

  public class TransmitStateIdle : TransmitStateBase
  {
    protected static TransmitStateIdle instance;

    internal static TransmitStateIdle Instance { get { lock (lockObject) { if (instance == null) { instance = new TransmitStateIdle(); } return instance; } } }

    public override bool OnSendSuccess(Dnp3Transport transport, TransportDnp3 transportDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, Communication.AsynchState asynchState)
    {
      return true;
    }
  }

  #endregion Idle State

  #region Assembly State

  public class TransmitStateAssembly : TransmitStateBase
  {
    protected static TransmitStateAssembly instance;

    internal static TransmitStateAssembly Instance { get { lock (lockObject) { if (instance == null) { instance = new TransmitStateAssembly(); } return instance; } } }

    public override bool OnSendSuccess(Dnp3Transport transport, TransportDnp3 transportDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, Communication.AsynchState asynchState)
    {
      // The final flag on the segment just sent means the whole message has gone out.
      if (transportDnp.TransportControl.Fin)
      {
        return true;
      }
      // Otherwise the sequence is advanced and the next segment is sent with the data-link
      // function of the previous one; false tells the caller the message is still in progress.
      transport.SetTransmitSequence();
      transport.DoSendTransportData(transportDnp.DataLink.DLControl.Function, userData, asynchState);
      return false;
    }
  }

  #endregion Assembly State
}
