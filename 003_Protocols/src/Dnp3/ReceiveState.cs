/*
 * Reassembles incoming transport segments into one message with two shared state objects, idle and
 * assembly, which the Dnp3Transport switches between with ChangeState. Each segment goes to the
 * current state's ReceiveSegment, which checks the segment's first and final flags and its
 * sequence, records the sequence on the transport and appends the payload to userData. A true
 * result means a message is complete.
 */
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3
{
  public abstract class ReceiveStateBase
  {
    /// <summary>
    /// The states hold no fields, so one lazily created instance of each, guarded by this lock,
    /// serves every transport.
    /// </summary>
    protected static readonly object lockObject = new object();

    public abstract bool ReceiveSegment(Dnp3Transport transport, TransportDnp3 transportDnp, ProtocolDataCollection transportSegment, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context);
  }

  #region Idle State

  public class ReceiveStateIdle : ReceiveStateBase
  {
    protected static ReceiveStateIdle instance;

    internal static ReceiveStateIdle Instance { get { lock (lockObject) { if (instance == null) { instance = new ReceiveStateIdle(); } return instance; } } }

    public override bool ReceiveSegment(Dnp3Transport transport, TransportDnp3 transportDnp, ProtocolDataCollection transportSegment, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
    {
      // A segment without the first flag has no message to join, so it is dropped and false is
      // returned.
      if (transportDnp.TransportControl.Fir)
      {
        transport.SetReceiveSequence(transportDnp.TransportControl.Sequence);
        transport.DoAddInitialSegment(transportSegment, userData);
        // A segment with both flags is a whole message, so it is reported complete and the state
        // stays idle.
        if (transportDnp.TransportControl.Fin)
        {
          return true;
        }
        transport.ChangeState(ReceiveStateAssembly.Instance);
        transport.DoReceiveSegmentComplete(transportDnp, userData, startTime, endTime, context);
      }
      return false;
    }
  }

  #endregion Idle State

  #region Assembly State

  public class ReceiveStateAssembly : ReceiveStateBase
  {
    protected static ReceiveStateAssembly instance;

    internal static ReceiveStateAssembly Instance { get { lock (lockObject) { if (instance == null) { instance = new ReceiveStateAssembly(); } return instance; } } }

    public override bool ReceiveSegment(Dnp3Transport transport, TransportDnp3 transportDnp, ProtocolDataCollection transportSegment, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
    {
      if (!(transportDnp.TransportControl.Fir))
      {
        // A repeated sequence is not appended again; if it carries the final flag, assembly ends
        // without reporting a message.
        if (transportDnp.TransportControl.Sequence == transport.GetReceiveSequence())
        {
          if (transportDnp.TransportControl.Fin)
          {
            transport.ChangeState(ReceiveStateIdle.Instance);
          }
          return false;
        }
        else if (transportDnp.TransportControl.Sequence == transport.GetNextReceiveSequence())
        {
          // If GetNextReceiveSequence returns 6 after segment 5, then segment 6 is appended and
          // becomes the new reference; any other sequence falls through and is ignored.
          transport.SetReceiveSequence(transportDnp.TransportControl.Sequence);
          transport.DoAddSegment(transportSegment, userData);
          if (transportDnp.TransportControl.Fin)
          {
            transport.ChangeState(ReceiveStateIdle.Instance);
            return true;
          }
          transport.DoReceiveSegmentComplete(transportDnp, userData, startTime, endTime, context);
        }
      }
      // A new first segment restarts assembly from that segment, as in the idle state.
      if (transportDnp.TransportControl.Fir)
      {
        transport.SetReceiveSequence(transportDnp.TransportControl.Sequence);
        transport.DoAddInitialSegment(transportSegment, userData);
        if (transportDnp.TransportControl.Fin)
        {
          transport.ChangeState(ReceiveStateIdle.Instance);
          return true;
        }
        transport.DoReceiveSegmentComplete(transportDnp, userData, startTime, endTime, context);
      }
      return false;
    }
  }

  #endregion Assembly State
}
