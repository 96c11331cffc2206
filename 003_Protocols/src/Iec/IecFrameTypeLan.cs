/*
 * Frames bytes with a two-byte header, a 0x68 byte and a length byte, followed by the data bytes,
 * with no checksum or stop byte. Send builds that stream and passes it to PortMonitor under
 * LockObject; ParseFrame reads the same layout back and copies the data bytes into userData.
 */
using System;
using BaseData.Messages;
using BaseData;
using Protocols.Communication;

namespace Protocols.Iec
{
    public class IecFrameTypeLan : IecFrameType
    {
        public IecFrameTypeLan()
        {            
        }

        public override bool Send(FrameType frameType, ProtocolDataCollection dataCollection, int length, object context)
        {
            if (null == dataCollection)
            {
                throw new ArgumentNullException("dataCollection");
            }
            // length must fit the single length byte, so it is limited to 1..255 and to the
            // collection size; only the first length elements are sent.
            if ((length <= 0) || (length > dataCollection.Count) || (length > 0xFF))
            {
                throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that dataCollection length or 255");
            }

            ProtocolDataCollection localStream = new ProtocolDataCollection();

            localStream.Add(new ProtocolData(0x68));
            localStream.Add(new ProtocolData((byte)length));
            for (int index = 0; index < length; index++)
            {
                localStream.Add(dataCollection[index]);
            }         

            lock (LockObject)
            {
                if (null != PortMonitor)
                {
                    return (PortMonitor.Send(localStream, localStream.Count, new AsynchState(dataCollection, length, context)));
                }
            }

            return (false);
        }

        /// <summary>
        /// This frame type has no settable parameters; every name returns false.
        /// </summary>
        public override bool SetParameter(string parameter, object value)
        {
            return false;
        }

        protected override Frame ParseFrame(ProtocolDataCollection userData, ProtocolDataCollection frameData, 
            VelroNex startTime, VelroNex endTime, ref int moreData, ref bool handled)
        {
            Frame frame = new Frame(frameData, FrameType.Variable, 0x00);
            int index = 0;

            if (frameData.Count < 1)
            {
                if (false == handled)
                {
                    handled = true;
                    moreData = 1;
                }
                return (null);
            }

            // The first byte, read as a FrameType, must be Variable; anything else raises a
            // FrameError and returns null.
            FrameType frameType = (FrameType)(frameData[index++].WordData);
            if (frameType != FrameType.Variable)
            {
                if (false == handled)
                {
                    handled = true;
                    RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frameData));
                }
                return (null);
            }

            if (frameData.Count < 2)
            {
                if (false == handled)
                {
                    handled = true;
                    moreData = 2 - frameData.Count;
                }
                return (null);
            }
            
            frame.Length = (byte)frameData[index++].WordData;
            // A whole frame is length + 2 bytes; with length 10 and 7 bytes received, moreData
            // becomes 5.
            if (frameData.Count < frame.Length + 2)
            {
                if (false == handled)
                {
                    handled = true;
                    moreData = frame.Length + 2 - frameData.Count;
                }
                return (null);
            }

            for (int i = 0; i < frame.Length; i++)
            {
                userData.Add(frameData[index++]);
            }

            // Unlike the incomplete paths, success sets handled regardless of its previous value.
            handled = true;
            return (frame);
        } 
    }
}
